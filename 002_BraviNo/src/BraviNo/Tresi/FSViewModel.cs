/*
 * Builds the view models behind an event explorer tree and a request editor tab. setupProjectTree
 * turns one connection description into a three-level tree: the connection, then each hub, then
 * each hub event. It links children and Parent in both directions and places the tree into the
 * shared Tree collection by URL. The request editor exposes its call state, documents and commands
 * as bound properties and derives IsCallStopped from IsCallInProgress. It also handles F5 and F1
 * for the whole tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace BraviNo.Tresi
    {
    [Serializable]
    public partial class EventsExplorerViewModel : ViewModelBase
        {
        /// <summary>
        /// Starts as null; setupProjectTree searches and adds to it, so it must hold a collection
        /// before that method runs.
        /// </summary>
        ObservableCollection<ConnectionViewModel> tree = null;
        TreeItemViewModel selectedItem = null;
        /// <summary>
        /// Command whose action ignores its parameter and does nothing.
        /// </summary>
        RelayCommand openMethodCommand = new RelayCommand(_ => { });

        public TreeItemViewModel SelectedItem
            {
            get { return selectedItem; }
            // Stores the value without raising a property change.
            set { selectedItem = value; }
            }

        public ObservableCollection<ConnectionViewModel> Tree
            {
            get { return tree; }
            }

        public RelayCommand OpenMethodCommand
            {
            get { return openMethodCommand; }
            }

        internal void setupProjectTree(ConnectionInfo conInfo)
            {
            var con = new ConnectionViewModel();
            // Both the name and the display name are the connection URL; the name is what is later
            // matched against existing nodes.
            con.RaiseAndSetIfChanged(ref con.name, conInfo.url, "Name");
            con.RaiseAndSetIfChanged(ref con.displayName, conInfo.url, "DisplayName");
            con.ConnectionInfo = conInfo;

            // Adds one service node per hub, in the order serverInfo yields them.
            foreach (HubInfo hub in conInfo.serverInfo)
                {
                var service = new HubServiceViewModel();
                service.RaiseAndSetIfChanged(ref service.name, hub.hubName, "Name");
                service.RaiseAndSetIfChanged(ref service.displayName, hub.hubName, "DisplayName");
                service.HubInfo = hub;

                // Each child is added to its parent's list and then given that parent, so the tree
                // can be walked both down and up.
                con.children.Add(service);
                service.Parent = con;

                if (hub.events.Length > 0)
                    {
                    foreach (FunctionInfo func in hub.events)
                        {
                        // Each event becomes a leaf node carrying the lightning image.
                        var operation = new HubMethodViewModel();
                        operation.RaiseAndSetIfChanged(ref operation.name, func.name, "Name");
                        operation.RaiseAndSetIfChanged(ref operation.image, "Images/lightning-small.png", "Image");
                        // The display name is the event name followed by its argument count. An
                        // event named Update with two arguments shows as "Update 2".
                        operation.RaiseAndSetIfChanged(ref operation.displayName, String.Format("{0} {1}", func.name, func.args.Length), "DisplayName");
                        operation.FunctionInfo = func;

                        service.children.Add(operation);
                        operation.Parent = service;
                        }
                    }
                }

            // remove any prior project sub tree of the same url
            var found = tree.FirstOrDefault(t => t.Name == con.Name);
            // Because the match is by URL, loading the same connection again replaces its node
            // instead of adding a duplicate.
            if (found != null)
                tree.Remove(found);

            // add the created conection tree to the project tree
            tree.Add(con);
            }
        }

    [Serializable]
    public partial class RequestEditorViewModel : ViewModelBase, ITabContent
        {
        string url = null;
        HubInfo hubInfo = null;
        ObservableCollection<Parameter> parameters = null;
        string statusColor = "Black";
        /// <summary>
        /// Shown as "-:-" until a response time is written.
        /// </summary>
        string responseElapsed = "-:-";
        FunctionInfo funcInfo = null;
        string name = "";
        /// <summary>
        /// Backs both IsCallInProgress and its inverse, IsCallStopped.
        /// </summary>
        bool isCallInProgress = false;
        System.Resources.ResourceManager resourceMgr = null;
        TextDocument reqDoc = null;
        TextDocument respDoc = null;
        /// <summary>
        /// Copied into respDoc on every read of ResponseDocument.
        /// </summary>
        string respText = "";
        FoldingManager foldingManager = null;
        /// <summary>
        /// This timer is started when a FoldingManager is assigned.
        /// </summary>
        DispatcherTimer foldingUpdateTimer = new DispatcherTimer();
        RelayCommand saveRequestCommand;
        RelayCommand openRequestCommand;
        RelayCommand runCommand;

        /// <summary>
        /// Tab-wide F-key handler. F5 runs the request through runCommand with a null parameter, F1
        /// opens the online help page, and any other key is ignored.
        /// </summary>
        void ITabContent.GlobalFKeyHandler(Key key)
            {
            switch (key)
                {
                case Key.F5:
                    ((ICommand)runCommand).Execute(null);
                    break;
                case Key.F1:
                    Help.openOnlineHelp("http://help.example/learn-more.aspx");
                    break;
                }
            }

        /// <summary>
        /// Both of these checks need FunctionInfo to be set; reading either while funcInfo is null
        /// throws.
        /// </summary>
        public bool MethodHasNoArguments
            {
            get { return funcInfo.args.Length == 0; }
            }

        public bool MethodHasArguments
            {
            get { return funcInfo.args.Length > 0; }
            }

        public bool IsCallInProgress
            {
            get { return isCallInProgress; }
            // Also raises IsCallStopped, because it is computed from the same field and a binding
            // would otherwise keep its old value.
            set
                {
                RaiseAndSetIfChanged(ref isCallInProgress, value, "IsCallInProgress");
                OnPropertyChanged("IsCallStopped");
                }
            }

        public bool IsCallStopped
            {
            get { return !isCallInProgress; }
            }

        public string StatusColor
            {
            get { return statusColor; }
            set { RaiseAndSetIfChanged(ref statusColor, value, "StatusColor"); }
            }

        public string ResponseElapsed
            {
            get { return responseElapsed; }
            set { RaiseAndSetIfChanged(ref responseElapsed, value, "ResponseElapsed"); }
            }

        public string Url
            {
            get { return url; }
            }

        public FoldingManager FoldingManager
            {
            get { return foldingManager; }
            // Assigning a manager starts the folding timer.
            set
                {
                foldingManager = value;
                foldingUpdateTimer.Start();
                }
            }

        public ObservableCollection<Parameter> Parameters
            {
            get { return parameters; }
            }

        public HubInfo HubInfo
            {
            get { return hubInfo; }
            }

        public FunctionInfo FunctionInfo
            {
            get { return funcInfo; }
            set { RaiseAndSetIfChanged(ref funcInfo, value, "FunctionInfo"); }
            }

        public TextDocument RequestDocument
            {
            get { return reqDoc; }
            set { RaiseAndSetIfChanged(ref reqDoc, value, "RequestDocument"); }
            }

        public TextDocument ResponseDocument
            {
            // Each read first writes respText into the document, so the document always shows
            // respText and any direct edit is overwritten on the next read. A document must be
            // assigned before the first read.
            get
                {
                respDoc.Text = respText;
                return respDoc;
                }
            set { RaiseAndSetIfChanged(ref respDoc, value, "ResponseDocument"); }
            }

        public string Name
            {
            get { return name; }
            set { RaiseAndSetIfChanged(ref name, value, "Name"); }
            }

        public void get_OpenHelpForEditorCommand()
            {
            }

        public RelayCommand RunCommand
            {
            get { return runCommand; }
            }

        public RelayCommand OpenRequestCommand
            {
            get { return openRequestCommand; }
            }

        public RelayCommand SaveRequestCommand
            {
            get { return saveRequestCommand; }
            }
        }
    }
