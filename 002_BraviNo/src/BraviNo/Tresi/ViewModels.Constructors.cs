/*
 * Builds the view models and wires their commands to the message bus and the services. The
 * explorers rebuild their trees from each ExploreJSProxyMessage, and the project explorer sends
 * open messages for the selected node. The request editor evaluates the argument scripts and
 * invokes the method off the UI thread, and it saves and loads requests as JSON. The load-test
 * editor wraps a PerfBoss, subscribes to plot messages on its first run and routes each point to
 * its plots. The about view collects licence data and runs the update, which logs each step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using BraviNo.Tresi.DataAccess;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace BraviNo.Tresi
{
    public partial class ProjectExplorerViewModel
    {
        /// <summary>
        /// An empty tree that each connection handed on fills.
        /// </summary>
        public ProjectExplorerViewModel()
        {
            tree = new ObservableCollection<ConnectionViewModel>();
            // The command acts only when the selected node is of the matching kind; otherwise it
            // does nothing.
            openMethodCommand = new RelayCommand(_ => { if (selectedItem is HubMethodViewModel) OpenNodeCommandAction(selectedItem); });
            openHubCommand = new RelayCommand(_ => { if (selectedItem is HubServiceViewModel) OpenNodeCommandAction(selectedItem); });
            openPerfTestCommand = new RelayCommand(_ =>
            {
                if (selectedItem is HubMethodViewModel m)
                {
                    var con = m.GetConnection();
                    // The message carries the URL, hub and method, with the sender tag
                    // "ProjectExplorer".
                    Logger.send(new OpenPerfTestMessage(con.BaseUrl, m.GetHub(), m.FunctionInfo, "ProjectExplorer"));
                }
            });
            // Each ExploreJSProxyMessage fills the tree from the connection info it carries.
            Logger.listen(Logger.WrapForDispatch(FSharpFunc<ExploreJSProxyMessage, Unit>.FromConverter(m => { setupProjectTree(m.ConInfo); return null; })));
        }

        /// <summary>
        /// A method node opens its request editor, a hub node its hub editor.
        /// </summary>
        internal void OpenNodeCommandAction(object node)
        {
            // A node of any other type is ignored. A hub node finds its connection through
            // NodeLocator, while a method node asks for its own connection.
            if (node is HubMethodViewModel method)
                Logger.send(new OpenMethodMessage(method.GetConnection().BaseUrl, method.GetHub(), method.FunctionInfo, "ProjectExplorer"));
            else if (node is HubServiceViewModel hub)
                Logger.send(new OpenHubMessage(Bootstrap.NodeLocator.FindConnection(hub).BaseUrl, hub.HubInfo, "ProjectExplorer"));
        }
    }

    public partial class EventsExplorerViewModel
    {
        public EventsExplorerViewModel()
        {
            tree = new ObservableCollection<ConnectionViewModel>();
            // This uses the same listener as the project explorer, so both trees follow the same
            // connections.
            Logger.listen(Logger.WrapForDispatch(FSharpFunc<ExploreJSProxyMessage, Unit>.FromConverter(m => { setupProjectTree(m.ConInfo); return null; })));
        }
    }

    public partial class RequestEditorViewModel
    {
        /// <summary>
        /// The request of one hub method: a script per argument, run on the hub's proxy.
        /// </summary>
        public RequestEditorViewModel(string url, HubInfo hubInfo, FunctionInfo funcInfo)
        {
            this.url = url;
            this.hubInfo = hubInfo;
            this.funcInfo = funcInfo;
            // For example, hub "chat" and method "send" give the name "chat.send".
            name = hubInfo.hubName + "." + funcInfo.name;
            // There is one Parameter per declared argument. An empty script makes
            // ScriptRun.execute give null for that argument.
            parameters = new ObservableCollection<Parameter>(funcInfo.args.Select(a => new Parameter { Name = a, Script = "" }));
            reqDoc = new TextDocument();
            respDoc = new TextDocument();
            // Run is disabled while a call is in progress, and it is enabled again when
            // IsCallInProgress goes back to false.
            runCommand = new RelayCommand(_ => run(), _ => !isCallInProgress);
            saveRequestCommand = new RelayCommand(_ => Dialogs.saveFile("Tresi request|*.request.json", file => saveRequest(file)));
            openRequestCommand = new RelayCommand(_ => Dialogs.openFile("Tresi request|*.request.json", file => openRequest(file)));
        }

        /// <summary>
        /// Runs the scripts and calls the method off the UI thread; the answer or the error shows
        /// in the response, with the elapsed time and the status colour.
        /// </summary>
        internal Task run()
        {
            // This is set before the task starts, so the command is disabled at once.
            IsCallInProgress = true;
            // The scripts are copied on the calling thread, so edits made during the call do not
            // change it.
            var scripts = parameters.Select(p => Tuple.Create(p.Script, p.Name)).ToArray();
            return Task.Run(() =>
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    var result = Client.invoke(funcInfo.name, hubInfo.proxy, scripts);
                    respText = JsonConvert.SerializeObject(result, Formatting.Indented);
                    StatusColor = "Green";
                }
                catch (Exception ex)
                {
                    // The first inner exception is shown instead of the task's wrapper.
                    var e = ex is AggregateException agg ? agg.Flatten().InnerExceptions[0] : ex;
                    respText = e.Message;
                    StatusColor = "Red";
                }
                // The time covers script evaluation, the call and the serialization.
                ResponseElapsed = string.Format("{0} ms", watch.ElapsedMilliseconds);
                // respText is a field, so the document change is raised by hand.
                OnPropertyChanged("ResponseDocument");
                IsCallInProgress = false;
            });
        }

        internal void saveRequest(string file)
        {
            // Saved as {"method": ..., "parameters": [{"Name": ..., "Script": ...}]}.
            File.WriteAllText(file, JsonConvert.SerializeObject(new { method = funcInfo.name, parameters = parameters.Select(p => new { p.Name, p.Script }) }, Formatting.Indented));
        }

        internal void openRequest(string file)
        {
            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file));
            // Saved parameters are matched by name. Saved entries with no match are ignored,
            // current parameters that are not in the file keep their scripts, and the method name
            // is not read.
            foreach (var p in saved["parameters"])
            {
                var param = parameters.FirstOrDefault(x => x.Name == (string)p["Name"]);
                if (param != null) param.Script = (string)p["Script"];
            }
        }
    }

    public partial class JsEditorViewModel
    {
        /// <summary>
        /// The hub proxy script of a connection.
        /// </summary>
        public JsEditorViewModel(ConnectionInfo conInfo)
        {
            // The tab title is "JS: " followed by the URL.
            name = "JS: " + conInfo.url;
            jsDoc = new TextDocument { Text = conInfo.proxyScript };
            foldingUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            exportJsCommand = new RelayCommand(_ => Dialogs.saveFile("JavaScript|*.js", file => exportJs(file)));
        }

        internal void exportJs(string file)
        {
            // Writes the current editor text, edits included.
            File.WriteAllText(file, jsDoc.Text);
        }
    }

    public partial class AboutViewModel
    {
        /// <summary>
        /// The version, edition and licence data; Install downloads and installs the update and
        /// logs each step here.
        /// </summary>
        public AboutViewModel()
        {
            var lic = LicenseBoss.currentLicense;
            version = Utils.currentAssemblyVersion;
            edition = lic.Mode + " Edition";
            // A licence with no Email node shows an empty string.
            licenseEmail = lic.RawLicense.SelectSingleNode("//Email")?.InnerText ?? "";
            // An end date of DateTime.MaxValue means the licence never expires.
            expiryDate = lic.EndDate == DateTime.MaxValue ? "Never" : lic.EndDate.ToShortDateString();
            copyright = ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(typeof(AboutViewModel).Assembly, typeof(AssemblyCopyrightAttribute)))?.Copyright ?? "";
            logs = new ObservableCollection<string>();
            // The dispatcher is captured at construction. log runs on the update's background
            // thread, so it adds lines through BeginInvoke.
            var dispatcher = Dispatcher.CurrentDispatcher;
            Action<string> log = line =>
            {
                Logger.log(Log.NewInfo(line));
                dispatcher.BeginInvoke(new Action(() => logs.Add(line)));
            };
            // Enabled only while canUpdate is true.
            installUpdateCommand = new RelayCommand(_ => Bootstrap.UpdateActions.RunUpdateInBackground<object>(log).Invoke(null), _ => canUpdate);
            openFileCommand = new RelayCommand(_ => Bootstrap.UpdateActions.LaunchFile<string>().Invoke("Install.log"));
        }
    }

    public partial class PrettyBoxViewModel
    {
        public PrettyBoxViewModel(string title, Log message)
        {
            this.title = title;
            msg = message is Log.Error e ? e.msg : message is Log.Warning w ? w.msg : ((Log.Info)message).msg;
            // Error is red, Warning is dark orange, and anything else is black.
            color = message.IsError ? "Red" : message.IsWarning ? "DarkOrange" : "Black";
        }
    }

    public partial class PerfEditorViewModel
    {
        /// <summary>
        /// A load test of one hub method; the load modes keep one checked and restore its defaults.
        /// </summary>
        public PerfEditorViewModel(string url, HubInfo hubInfo, FunctionInfo funcInfo)
        {
            this.url = url;
            this.hubInfo = hubInfo;
            this.funcInfo = funcInfo;
            name = "Load: " + hubInfo.hubName + "." + funcInfo.name;
            parameters = new ObservableCollection<Parameter>(funcInfo.args.Select(a => new Parameter { Name = a, Script = "" }));
            statusColor = "Black";
            responseElapsed = "-:-";
            isConstantLoadChecked = true;
            selectedStrategy = "Constant";
            // A Lite licence disables load testing; runTest checks this flag.
            hasCorrectOperationMode = !LicenseBoss.isLite;
            ratesPlot = new RatesPlot();
            avePlot = new AvePlot();
            perfSetup = new PerfSetup();
            // One error file per hub method in the store folder; for example,
            // "chat.send.errors.txt".
            var errorFile = Path.Combine(Store.folder, string.Format("{0}.{1}.errors.txt", hubInfo.hubName, funcInfo.name));
            // The lambda reads the parameters on every invocation, so script edits reach a test
            // that is already running.
            perfBoss = new PerfBoss(url, hubInfo.hubName, funcInfo.name, () => parameters.Select(p => Tuple.Create(p.Script, p.Name)).ToArray(), errorFile);
            // The grid shows the same PerfStat object that PerfBoss updates.
            summaryStat = new ObservableCollection<PerfStat> { perfBoss.stat };
            reqDoc = new TextDocument();
            respDoc = new TextDocument();
            foldingUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            runPerfCommand = new RelayCommand(_ => runTest());
            stopPerfCommand = new RelayCommand(_ => perfBoss.stop());
            viewErrorFileCommand = new RelayCommand(_ => { if (File.Exists(errorFile)) System.Diagnostics.Process.Start(errorFile); });
            // Only a switch to checked resets perfSetup to that mode's defaults; an unchecked
            // change does nothing. selectedStrategy is set as a field here, so these lines raise
            // no change for it.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsConstantLoadChecked" && isConstantLoadChecked) { perfSetup.DefaultConstantLoad(); selectedStrategy = "Constant"; }
                if (e.PropertyName == "IsIncrementingLoadChecked" && isIncrementingLoadChecked) { perfSetup.DefaultIncrementingLoad(); selectedStrategy = "Incrementing"; }
                if (e.PropertyName == "IsBurstLoadChecked" && isBurstLoadChecked) { perfSetup.DefaultBurstLoad(); selectedStrategy = "Burst"; }
            };
        }

        /// <summary>
        /// Starts the test in the checked mode; not in Lite mode.
        /// </summary>
        internal void runTest()
        {
            // In Lite mode only the status colour and a warning change.
            if (!hasCorrectOperationMode)
            {
                StatusColor = "Red";
                Logger.log(Log.NewWarning("Load testing is not available in the Lite mode of your license."));
                return;
            }
            ratesPlot.Reset();
            avePlot.Reset();
            // The subscription is made only once, so rerunning the test does not add a second
            // listener.
            if (plotSubscription == null)
                plotSubscription = Logger.listen(Logger.WrapForDispatch(FSharpFunc<DatePointPlotMessage, Unit>.FromConverter(m => { addPoint(m); return null; })));
            // Burst wins over Incrementing, and Incrementing wins over Constant. start does
            // nothing while a test is already active.
            perfBoss.start(perfSetup, isBurstLoadChecked ? PerfLoadMode.Burst : isIncrementingLoadChecked ? PerfLoadMode.Incrementing : PerfLoadMode.Constant);
            StatusColor = "Green";
            OnPropertyChanged("CanStartTest");
            OnPropertyChanged("CanStopTest");
        }

        IDisposable plotSubscription;

        internal void addPoint(DatePointPlotMessage m)
        {
            // Points are added only while this editor's test is active. The state changes below
            // are raised for every message, so the buttons refresh on each tick.
            if (perfBoss.isTestActive) switch (m)
            {
                case DatePointPlotMessage.HttpWebCreatedPerSec p: ratesPlot.AddCreatedPerSecPoint(p.item); break;
                case DatePointPlotMessage.HttpWebAbortedPerSec p: ratesPlot.AddAbortedPerSecPoint(p.item); break;
                case DatePointPlotMessage.HttpWebFailedPerSec p: ratesPlot.AddFailedPerSecPoint(p.item); break;
                case DatePointPlotMessage.HttpWebAveLifetime p: avePlot.AddAveLifetimePoint(p.item); break;
                case DatePointPlotMessage.HttpWebAveQueuetime p: avePlot.AddAveQueuetimePoint(p.item); break;
                case DatePointPlotMessage.BytesPerSec p: ratesPlot.AddSizePerSecPoint(p.item1, p.item2); break;
            }
            OnPropertyChanged("CanStartTest");
            OnPropertyChanged("CanStopTest");
            OnPropertyChanged("CanViewErrors");
        }
    }
}
