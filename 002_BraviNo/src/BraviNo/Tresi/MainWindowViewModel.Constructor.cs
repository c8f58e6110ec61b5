/*
 * The main window's view model. The constructor sets up the panes, trace levels and menu commands.
 * It then subscribes to Logger messages that append to the log and console documents, open tabs
 * for hubs, methods and load tests, forward new cookies to the active connection and refresh
 * connection state. Connecting and disconnecting run on a task and report through the status bar
 * and the connection image. Every settings dialog takes the same path: it is shown, saved through
 * ISettingsEditor when accepted, and the connection is restarted in the background when the editor
 * asks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using BraviNo.Tresi.DataAccess;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.FSharp.Core;
using Xceed.Wpf.AvalonDock.Layout;

namespace BraviNo.Tresi
{
    public partial class MainWindowViewModel
    {
        /// <summary>
        /// The document pane, the log and console panes, the trace levels and a command per job;
        /// the messages of the trees and dialogs open tabs and drive the connection.
        /// </summary>
        public MainWindowViewModel()
        {
            docPane = new LayoutDocumentPane();
            logDocument = new TextDocument();
            console = FSharpOption<object>.Some(new TextDocument());
            statusBarInfo = new StatusBarInfo();
            traceLevels = Enum.GetValues(typeof(Microsoft.AspNet.SignalR.Client.TraceLevels)).Cast<Microsoft.AspNet.SignalR.Client.TraceLevels>().ToList();
            selectedTrace = Microsoft.AspNet.SignalR.Client.TraceLevels.None;
            connectionLimit = 1;
            canDiscover = true;
            // Load tests are disabled when LicenseBoss.isLite holds.
            canRunLoadTest = !LicenseBoss.isLite;
            isNotRegisteredLicense = LicenseBoss.currentLicense.MustRegister;
            connectionImage = "Images/disconnected.png";

            discoverComand = new RelayCommand(_ => Dialogs.show(AddUrlView.create()));
            connectOrDisconnectComand = new RelayCommand(_ => connectOrDisconnect(), _ => HasActiveConnection);
            openJsCommand = new RelayCommand(_ =>
            {
                var con = HubPool.getLastActiveConnection();
                // The "js:" prefix gives the JS tab a key distinct from the hub tab for the same
                // URL; "perf:" below does the same for load tests.
                tryAddTab(new TabDocument("JS", JsEditorView.create(con.ConnectionInfo)), "js:" + con.url);
            }, _ => HasActiveConnection);
            openLoadTestCommand = new RelayCommand(_ =>
            {
                var m = selectedHubMethodVM;
                // Runs only with a selected hub method, as its CanExecute requires.
                Logger.send(new OpenPerfTestMessage(m.GetConnection().BaseUrl, m.GetHub(), m.FunctionInfo, "MainWindow"));
            }, _ => selectedHubMethodVM != null);
            openAboutComand = new RelayCommand(_ => Dialogs.show(AboutView.create()));
            openHeadersCommand = new RelayCommand(_ => editSettings(HttpHeadersEditorView.create()));
            openCookieCommand = new RelayCommand(_ => editSettings(CookieEditorView.create()));
            openCertsCommand = new RelayCommand(_ => editSettings(CertificateEditorView.create()));
            openCredentialsCommand = new RelayCommand(_ => editSettings(AuthEditorView.create()));
            configProxyComand = new RelayCommand(_ => editSettings(WebProxyEditorView.create()));
            addLicenseCommand = new RelayCommand(_ => Dialogs.openFile("License|*.lic;*.xml", addLicense));

            var log = (TextDocument)console.Value;
            // Log text goes to the log document and HTTP requests and responses to the console
            // document; every subscription is held in one CompositeDisposable.
            openMethodDisposable = new CompositeDisposable(
                listen<Log>(l => logDocument.Text += l is Log.Error e ? e.msg : l is Log.Warning w ? w.msg : ((Log.Info)l).msg),
                listen<HttpRequestMessage>(r => log.Text += "REQUEST " + r + Environment.NewLine),
                listen<HttpResponseMessage>(r => log.Text += "RESPONSE " + r + Environment.NewLine),
                listen<OpenMethodMessage>(m => tryAddTab(new TabDocument(m.HubMethod.name, RequestEditorView.create(m.Url, m.Hub, m.HubMethod)), m.Url + "/" + m.Hub.hubName + "." + m.HubMethod.name)),
                listen<OpenHubMessage>(m => tryAddTab(new TabDocument(m.Hub.hubName, HubEditorView.create(m.Url, m.Hub)), m.Url + "/" + m.Hub.hubName)),
                listen<OpenPerfTestMessage>(m => tryAddTab(new TabDocument("Load " + m.HubMethod.name, PerfEditorView.create(m.Url, m.Hub, m.HubMethod)), "perf:" + m.Url + "/" + m.Hub.hubName + "." + m.HubMethod.name)),
                listen<NewCookieMessage>(m => HubPool.getLastActiveConnection().Connection?.addCookie(m.Cookie)),
                listen<ExploreJSProxyMessage>(m =>
                {
                    // Re-evaluates everything that depends on HasActiveConnection, then connects
                    // at once if the message asks for it.
                    OnPropertyChanged("HasActiveConnection");
                    connectOrDisconnectComand.RaiseCanExecuteChanged();
                    openJsCommand.RaiseCanExecuteChanged();
                    if (m.OpenConnectionImmediately) connectOrDisconnect();
                }));
        }

        /// <summary>
        /// Wraps a C# action as an F# function for Logger.listen, returning null as Unit.
        /// </summary>
        static IDisposable listen<T>(Action<T> f) =>
            Logger.listen(Logger.WrapForDispatch(FSharpFunc<T, Unit>.FromConverter(x => { f(x); return null; })));

        public object Console => console.Value;

        /// <summary>
        /// Starts the active connection, or stops it when it is connected.
        /// </summary>
        internal void connectOrDisconnect()
        {
            var url = HubPool.getLastActiveConnection().url;
            // The state is read before the task starts, so the action means stop if connected at
            // that moment and start otherwise.
            var connected = HubPool.isConnected(url);
            statusBarInfo.Text = connected ? "Disconnecting " + url : "Connecting " + url;
            Task.Run(() =>
            {
                try
                {
                    if (connected) HubPool.stop(url); else HubPool.start(url);
                }
                catch (Exception ex)
                {
                    // A failure is logged, and the status below still shows the real state.
                    Logger.log(Log.NewError(ex.GetBaseException().Message));
                }
                // Re-read after the attempt, so a failed start shows the disconnected image and
                // "Disconnected from".
                var now = HubPool.isConnected(url);
                ConnectionImage = now ? "Images/connected.png" : "Images/disconnected.png";
                statusBarInfo.Text = (now ? "Connected to " : "Disconnected from ") + url;
            });
        }

        /// <summary>
        /// Shows a settings dialog; on OK its view model saves, and the active connection is made
        /// again in the background when the user asked for it.
        /// </summary>
        void editSettings(Window dialog)
        {
            // Cancelling or closing the dialog leaves the settings unchanged.
            if (Dialogs.show(dialog) != true) return;
            var vm = (ISettingsEditor)dialog.DataContext;
            vm.save();
            var url = HubPool.getLastActiveConnection().url;
            // The restart happens only when the editor asks and a connection URL exists; it runs
            // off the UI thread and logs any failure.
            if (vm.restart && !string.IsNullOrWhiteSpace(url)) Task.Run(() =>
            {
                try
                {
                    HubPool.restart(url);
                }
                catch (Exception ex)
                {
                    Logger.log(Log.NewError(ex.GetBaseException().Message));
                }
            });
        }

        /// <summary>
        /// Puts the picked licence file beside the program and checks it.
        /// </summary>
        void addLicense(string file)
        {
            // The file is copied with overwrite before the check; the message reports the result,
            // and a valid licence takes effect only after a restart.
            File.Copy(file, LicenseBoss.licenseFile, true);
            var check = LicenseBoss.checkLicenseFile(LicenseBoss.licenseFile);
            PrettyBoxView.show("License", check.Item1 ? Log.NewInfo(check.Item2 + " Restart Tresi to use it.") : Log.NewError(check.Item2));
        }
    }

    /// <summary>
    /// A settings dialog's view model: it saves what the user entered and may ask for the
    /// connection to be made again.
    /// </summary>
    internal interface ISettingsEditor
    {
        /// <summary>
        /// editSettings calls save only after the dialog is accepted, and reads restart after save.
        /// </summary>
        void save();
        bool restart { get; }
    }
}
