/*
 * View models for a WPF desktop client: a script editor tab, an about dialog, a message box,
 * license registration and a project tree of server connections. Most classes expose internal
 * fields through properties so other code in the assembly can fill them directly. The project tree
 * is built from a connection's hub and method descriptions and replaces any earlier node for the
 * same URL. License registration calls a remote service over basic HTTP and reports any failure as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.AvalonDock.Layout;
using Microsoft.AspNet.SignalR.Client;

using FSharpx;
using FSharpx.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using OxyPlot;
using System.Runtime.CompilerServices;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Document;
using Newtonsoft.Json.Linq;

using BraviNo.CS.BraviNoHost.Common;
using BraviNo.CS.BraviNoHost.Common.BravinoSvc;
using BraviNo.FS.BraviNoHost.Common;

using BraviNo.Tresi;
using BraviNo.Licensing;

using Newtonsoft.Json;

using System.DirectoryServices.AccountManagement;

namespace BraviNo.Tresi {
    [Serializable]
    public partial class JsEditorViewModel : ViewModelBase, ITabContent {
        internal string name;
        public string Name { 
            get { return name; } 
            set {
                // Passing the field by reference lets the base helper assign it and raise the Name
                // change itself.
                RaiseAndSetIfChanged(ref this.name, value, "Name");
            }
        }

        internal TextDocument jsDoc;
        public TextDocument JsDocument {
            get { return jsDoc; }
            set {
                RaiseAndSetIfChanged(ref this.jsDoc, value, "JsDocument");
            }
        }

        /// <summary>
        /// The setter does not raise a change notification; it only stores the manager and starts
        /// the folding timer.
        /// </summary>
        internal FoldingManager foldingManager;
        public FoldingManager FoldingManager {
            get { return foldingManager; }
            set {
                foldingManager = value;
                // The timer must already be created before this setter runs, or Start throws a
                // NullReferenceException.
                foldingUpdateTimer.Start();
            }
        }

        internal System.Resources.ResourceManager resourceMgr;
        /// <summary>
        /// Started by the FoldingManager setter, so folding updates begin only once an editor hands
        /// over its manager.
        /// </summary>
        internal System.Windows.Threading.DispatcherTimer foldingUpdateTimer;
        
        internal RelayCommand exportJsCommand;
        public RelayCommand ExportJsCommand {
            get { return exportJsCommand; }
        }

        /// <summary>
        /// An explicit interface implementation, so it is reachable only through ITabContent; keys
        /// other than F1 are ignored.
        /// </summary>
        void ITabContent.GlobalFKeyHandler(Key key) {
            if (key == Key.F1) {
                Help.openOnlineHelp("http://help.example/learn-more.aspx");
            }
        }
    }

    [Serializable]
    public partial class AboutViewModel : ViewModelBase {

        /// <summary>
        /// These fields back getter-only properties with no change notification, so the values must
        /// be set before the view binds; only Logs updates the view later, through its collection
        /// events.
        /// </summary>
        internal bool canUpdate;
        internal string version;
        internal string edition;
        internal string copyright;
        internal string expiryDate;
        internal string licenseEmail;
        internal ObservableCollection<string> logs;
        internal RelayCommand installUpdateCommand;
        internal RelayCommand openFileCommand;

        public RelayCommand OpenFileCommand {
            get { return openFileCommand; }
        }
        public string Version {
            get { return version; }
        }
        public string Email {
            get { return licenseEmail; }
        }
        public string Edition {
            get { return edition; }
        }
        public ObservableCollection<string> Logs {
            get { return logs; }
        }
        public bool CanUpdate {
            get { return canUpdate; }
        }
        public string Copyright {
            get { return copyright; }
        }
        public string ExpiryDate {
            get { return expiryDate; }
        }
        public RelayCommand InstallUpdateCommand {
            get { return installUpdateCommand; }
        }
    }

    [Serializable]
    public partial class PrettyBoxViewModel : ViewModelBase {
        /// <summary>
        /// Title, message and colour are exposed read-only, so they are fixed once the box is
        /// shown.
        /// </summary>
        internal string title;
        internal string msg;
        internal string color;
        public string Message {
            get { return this.msg; }
        }
        public string Color {
            get { return this.color; }
        }
        public string Title {
            get { return this.title; }
        }
    }

    [Serializable]
    public class RegisterLicenseViewModel : ViewModelBase {
        /// <summary>
        /// A new binding and client are created on each call. Any exception, including a license
        /// with no Email node, is caught and turned into false.
        /// </summary>
        internal bool registerLicense(IBraviNoLicense lic) {
            try {
                BasicHttpBinding bind = new BasicHttpBinding();
                EndpointAddress addr = new EndpointAddress("http://licensing.example/svc/LicenseService.svc");
                BraviNoServiceClient client = new BraviNoServiceClient(bind, addr);

                // The first argument of the service call comes from this singleton.
                string ipAddress = Utils.MacIP.Instance.Get();
                return client.RegisterInstallation2(ipAddress, lic.Mode.ToString(), lic.RawLicense.SelectSingleNode("//Email").InnerText, lic.StartDate.ToString(), lic.EndDate.ToString(), lic.RawLicense.OuterXml);
            } catch (Exception) {
                return false;
            }
        }
    }
    
    [Serializable]
    public partial class ProjectExplorerViewModel : ViewModelBase {

        internal ObservableCollection<ConnectionViewModel> tree;
        public ObservableCollection<ConnectionViewModel> Tree {
            get { return tree; }
        }

        internal TreeItemViewModel selectedItem;
        public TreeItemViewModel SelectedItem {
            get { return selectedItem; }
            set {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        internal RelayCommand openMethodCommand;
        public RelayCommand OpenPerfTestCommand {
            get {
                return openPerfTestCommand;
            }
        }
        internal RelayCommand openPerfTestCommand;

        public RelayCommand OpenMethodCommand {
            get { return openMethodCommand; }
        }

        internal RelayCommand openHubCommand;
        public RelayCommand OpenHubCommand {
            get { return openHubCommand; }
        }

        public RelayCommand OpenNodeCommand {
            // Each read builds a new command that can always execute.
            get { return new RelayCommand(n => OpenNodeCommandAction(n), t => true); }
        }

        internal void setupProjectTree(ConnectionInfo conInfo) {
            ConnectionViewModel conVM = new ConnectionViewModel() {
                Name = conInfo.url,
                DisplayName = conInfo.url,
                ConnectionInfo = conInfo
            };
            // Proxies are created on the connection before its hub list is walked.
            conInfo.CreateProxies();
            foreach (var hubInfo in conInfo.serverInfo) {
                HubServiceViewModel hubVM = new HubServiceViewModel() {
                    Name = hubInfo.hubName,
                    DisplayName = hubInfo.hubName,
                    HubInfo = hubInfo
                };
                conVM.children.Add(hubVM);
                hubVM.Parent = conVM;

                // Each method's arity goes into its label: 0 args gives "", 1 gives "(1 arg)", 3
                // gives "(3 args)", so a method Send with 3 args shows as "Send (3 args)".
                foreach (var mi in hubInfo.data) {
                    string args;
                    if (mi.args.Length == 0) {
                        args = "";
                    } else if (mi.args.Length == 1) {
                        args = "(1 arg)";
                    } else {
                        args = String.Format("({0} args)", mi.args.Length);
                    }

                    HubMethodViewModel methodVM = new HubMethodViewModel() {
                        Name = mi.name,
                        DisplayName = String.Format("{0} {1}", mi.name, args),
                        FunctionInfo = mi
                    };
                    hubVM.children.Add(methodVM);
                    methodVM.Parent = hubVM;
                }
            }

            // TryFind returns an F# option whose None is null, which the next line tests. A match
            // is by Name, which is the connection URL.
            var existingConnection = Microsoft.FSharp.Collections.SeqModule.TryFind<ConnectionViewModel>(FSharpFunc<ConnectionViewModel, bool>.FromConverter(s => s.Name == conVM.Name), tree);
            if (existingConnection != null) tree.Remove(existingConnection.Value);
            // Because any earlier node with this URL is removed first, reloading a connection
            // replaces its node rather than adding a duplicate, and the new node goes to the end
            // of the tree.
            tree.Add(conVM);
        }
    }
}
