/*
 * View models for a hub-testing UI. HubEditorViewModel holds the state of one open hub tab: its
 * URL, hub metadata, argument list, event, method and state trees, AvalonEdit text documents and
 * an OxyPlot timeline. Each hub result, invocation or received message adds an arrow annotation
 * and a DatePoint to that timeline. HubInfoSelection and ClientMethodSelection wrap hub and
 * function metadata with a selection flag and a count-based display name. AddUrlViewModel backs a
 * dialog in which setting SelectedUri looks the URI up in stored history, connects through HubPool
 * with the stored request headers, keeps the returned ConnectionInfo and then rebuilds the hub and
 * header lists from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using BraviNo.Tresi.CS;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Document;
using OxyPlot;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;
using BraviNo.Licensing;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.AspNet.SignalR.Client.Hubs;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using BraviNo.Tresi.DataAccess;

namespace BraviNo.Tresi
{
    [global::System.Serializable, global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class HubEditorViewModel : ViewModelBase, ITabContent
    {
        /// <summary>
        /// Address of the hub tab, exposed read-only through Url.
        /// </summary>
        internal string url;
        
        internal HubInfo hubInfo;
        
        /// <summary>
        /// Reference time for the timeline; each add method subtracts it from the item's timestamp
        /// to get elapsed seconds.
        /// </summary>
        internal DateTime start;
        
        internal EventCallSummary eventCallSummary;
        
        /// <summary>
        /// Arguments listed through RequestArguments; SelectedArgument holds one of them or null.
        /// </summary>
        internal ObservableCollection<Argument> reqArgs;
        
        /// <summary>
        /// Maximum number of timeline points; adjustAxes drops the oldest point once timelinePoints
        /// grows past it.
        /// </summary>
        internal int eventLimit;
        
        /// <summary>
        /// Counter behind the sequential message numbers; getMsg changes it only through
        /// Interlocked.Increment, so a counter at 0 gives the first message the number 1.
        /// </summary>
        internal int eventCounter;
        
        internal Argument selectedArg;
        
        internal ObservableCollection<HubEventItem> eventsTree;
        
        internal ObservableCollection<HubMethodViewModel> methodsTree;
        
        internal ObservableCollection<HubStateVar> stateVariables;
        
        internal global::System.Resources.ResourceManager resourceMgr;
        
        internal TextDocument doc;
        
        internal TextDocument reqDoc;
        
        internal TextDocument respDoc;
        
        /// <summary>
        /// One entry per item added to the timeline, each at value 30.0; adjustAxes trims it from
        /// the front.
        /// </summary>
        internal List<DatePoint> timelinePoints;
        
        internal PlotModel plot;
        
        internal FoldingManager foldingManager;
        
        /// <summary>
        /// Started by the FoldingManager setter.
        /// </summary>
        internal DispatcherTimer foldingUpdateTimer;

        /// <summary>
        /// Builds arrows for hub results and received messages from a time, a label and a colour.
        /// </summary>
        internal FSharpFunc<Tuple<DateTime, string, OxyColor>, ArrowAnnotation> messageDownArrowBuilder;
        
        /// <summary>
        /// Builds arrows for outgoing invocations straight from the InvocationItem.
        /// </summary>
        internal FSharpFunc<InvocationItem, ArrowAnnotation> messageUpArrowBuilder;
        
        /// <summary>
        /// Subscription released by Dispose, together with hubResultDisposable.
        /// </summary>
        internal IDisposable hubInvokeDisposable;

        internal IDisposable hubResultDisposable;

        internal RelayCommand closeCommand;

        public EventCallSummary EventCallSummary
        {
            get
            {
                return eventCallSummary;
            }
        }
        
        public Argument SelectedArgument
        {
            
            get
            {
                return selectedArg;
            }
            set
            {
                this.RaiseAndSetIfChanged<Argument>(ref selectedArg, value, "SelectedArgument");
                // The request editor shows the literal text "null" when no argument is selected,
                // otherwise the argument value's ToString.
                reqDoc.Text = selectedArg == null ? "null" : selectedArg.value.ToString();
                // ReqDocument is raised by hand because the document object stays the same and
                // only its text changes, so the bound editor would not otherwise be told.
                OnPropertyChanged("ReqDocument");
            }
        }

        /// <summary>
        /// Releases the invoke subscription first, then the result subscription.
        /// </summary>
        public void Dispose()
        {
            hubInvokeDisposable.Dispose();
            hubResultDisposable.Dispose();
        }
        
        public ObservableCollection<Argument> RequestArguments
        {
            get
            {
                return this.reqArgs;
            }
        }
        
        public RelayCommand ClosedCommand
        {
            get
            {
                return this.closeCommand;
            }
        }
        
        public string Url
        {
            get
            {
                return this.url;
            }
        }
        
        public ObservableCollection<HubEventItem> EventsTree
        {
            get
            {
                return this.eventsTree;
            }
        }
        
        public ObservableCollection<HubMethodViewModel> MethodsTree
        {
            get
            {
                return this.methodsTree;
            }
        }
        
        public ObservableCollection<HubStateVar> StateTree
        {
            get
            {
                return this.stateVariables;
            }
        }
        
        public FoldingManager FoldingManager
        {
            get
            {
                return this.foldingManager;
            }
            set
            {
                this.foldingManager = value;
                // Setting the manager starts the timer, so folding updates begin only once the
                // view has supplied a manager.
                this.foldingUpdateTimer.Start();
            }
        }
        
        public HubInfo HubInfo
        {
            get
            {
                return this.hubInfo;
            }
        }
        
        public TextDocument Document
        {
            get
            {
                return this.doc;
            }
            set
            {
                this.RaiseAndSetIfChanged<TextDocument>(ref doc, value, "Document");
            }
        }
        
        public TextDocument ReqDocument
        {
            get
            {
                return this.reqDoc;
            }
            set
            {
                this.RaiseAndSetIfChanged<TextDocument>(ref reqDoc, value, "ReqDocument");
            }
        }
        
        public PlotModel Plot
        {
            get
            {
                return this.plot;
            }
        }
        
        /// <summary>
        /// Only F1 is handled, by opening the online help page; every other key is ignored.
        /// </summary>
        void ITabContent.GlobalFKeyHandler(Key key)
        {
            if (key == Key.F1)
            {
                Help.openOnlineHelp("http://help.example/learn-more.aspx");
            }
        }
        
        /// <summary>
        /// Builds one MessageItem from all arguments. Each argument's ToString is joined with a
        /// line of dashes that has a blank line above and below it, so arguments "a" and "b" become
        /// "a", blank line, dashes, blank line, "b". A null array throws ArgumentNullException. An
        /// empty array gives an empty text but still takes a number.
        /// </summary>
        internal MessageItem getMsg<T>(T[] args)
        {
            if (args == null)
            {
                throw new System.ArgumentNullException("array");
            }
            var strings = args.Select(i => i.ToString());
            var res = string.Join("\r\n\r\n------------------------------\r\n\r\n", strings);
            // Interlocked keeps the numbers distinct even when messages arrive on several threads.
            var number = Interlocked.Increment(ref eventCounter);
            return new MessageItem(number, res);
        }

        /// <summary>
        /// Arrow width is 1.5/25 of the height, so a height of 50 gives 3.0.
        /// </summary>
        internal double getArrowWidth(double height)
        {
            return (1.5 * height) / 25.0;
        }
        
        internal FSharpFunc<Tuple<DateTime, string, OxyColor>, ArrowAnnotation> getMessageDownArrow()
        {
            // Incoming arrows get a base of 40.0, held in a mutable reference cell passed to the
            // arrow builder.
            var arrowBase = new FSharpRef<double>(40.0);
            return new global::Bootstrap.TimelineArrows.IncomingArrow(arrowBase);
        }
        
        internal FSharpFunc<InvocationItem, ArrowAnnotation> getMessageUpArrow()
        {
            // Outgoing arrows use a smaller base of 30.0, so they can be told apart from incoming
            // ones.
            var arrowBase = new FSharpRef<double>(30.0);
            return new global::Bootstrap.TimelineArrows.OutgoingArrow(arrowBase);
        }
        
        /// <summary>
        /// The elapsed value is not read. At most one point is removed per call, and each add
        /// method adds exactly one point first, so the count settles at eventLimit. For example,
        /// with a limit of 3 a fourth point brings the count to 4 and then back to 3. Only
        /// timelinePoints is trimmed; arrows already added stay in plot.Annotations.
        /// </summary>
        internal void adjustAxes<T>(T elapsed)
        {
            if (timelinePoints.Count > eventLimit)
            {
                timelinePoints.RemoveAt(0);
                plot.InvalidatePlot(true);
            }
        }
        
        /// <summary>
        /// Records a hub response as an orange arrow labelled "Response" at the result's own time.
        /// </summary>
        internal void addHubResultToTimeline(HubResult2 hubResult)
        {
            double elapsed = (hubResult.dt - start).TotalSeconds;
            var arrow = messageDownArrowBuilder.Invoke(Tuple.Create(hubResult.dt, "Response", OxyColors.DarkOrange));
            plot.Annotations.Add(arrow);
            timelinePoints.Add(new DatePoint { dt = hubResult.dt, value = 30.0 });
            // Trimming runs after the new point is added, so the count compared with eventLimit
            // already includes it.
            adjustAxes<double>(elapsed);
            // Redrawn here even when adjustAxes removed nothing, so the new arrow always appears.
            plot.InvalidatePlot(true);
        }
        
        /// <summary>
        /// Records an outgoing invocation; its label and colour come from the up-arrow builder
        /// rather than from this method.
        /// </summary>
        internal void addInvocationToTimeline(InvocationItem msgItem)
        {
            double elapsed = (msgItem.Timestamp - start).TotalSeconds;
            var arrow = messageUpArrowBuilder.Invoke(msgItem);
            plot.Annotations.Add(arrow);
            timelinePoints.Add(new DatePoint { dt = msgItem.Timestamp, value = 30.0 });
            adjustAxes<double>(elapsed);
            plot.InvalidatePlot(true);
        }
        
        internal void addMessageToTimeline(MessageItem msgItem)
        {
            double elapsed = (msgItem.Timestamp - start).TotalSeconds;
            // Received messages are blue and labelled with their sequence number, so a MessageItem
            // with Count 7 is shown as "Event 7".
            var arrow = messageDownArrowBuilder.Invoke(Tuple.Create(msgItem.Timestamp, "Event " + msgItem.Count, OxyColors.Blue));
            plot.Annotations.Add(arrow);
            timelinePoints.Add(new DatePoint { dt = msgItem.Timestamp, value = 30.0 });
            adjustAxes<double>(elapsed);
            plot.InvalidatePlot(true);
        }
    }
    /// <summary>
    /// Wraps a HubInfo with a bindable selection flag and a display name.
    /// </summary>
    [global::System.Serializable, global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class HubInfoSelection : ViewModelBase
    {
        internal HubInfo hubInfo;
        internal bool isSelected;

        public HubInfoSelection(HubInfo hubInfo)
        {
            this.hubInfo = hubInfo;
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.RaiseAndSetIfChanged<bool>(ref isSelected, value, "IsSelected");
            }
        }

        public string Name
        {
            get
            {
                // The name counts the entries in hubInfo.data as methods: a hub "chat" with 3
                // entries shows "chat (3 methods)", and one with none shows "chat (no methods)".
                var methodCount = hubInfo.data.Length;
                switch (methodCount)
                {
                    case 0:
                        return string.Format("{0} (no methods)", hubInfo.hubName);
                    case 1:
                        return string.Format("{0} (1 method)", hubInfo.hubName);
                    default:
                        return string.Format("{0} ({1} methods)", hubInfo.hubName, methodCount);
                }
            }
        }

        public HubInfo HubInfo
        {
            get { return this.hubInfo; }
        }

    }
    /// <summary>
    /// Wraps a function's metadata with a selection flag. IsSelected can only be set, and Name
    /// reads funcInfo, so funcInfo must be set before Name is bound.
    /// </summary>
    [global::System.Serializable, global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public class ClientMethodSelection : ViewModelBase
    {
        internal HubInfo hubInfo;
        internal FunctionInfo funcInfo;
        internal bool isSelected;

        public bool IsSelected
        {
            set
            {
                this.RaiseAndSetIfChanged<bool>(ref isSelected, value, "IsSelected");
            }
        }

        public string Name
        {
            get
            {
                // A function "send" with two arguments shows "send (2 args)", with one it shows
                // "send (1 arg)", and with none "send (no args)".
                var argCount = funcInfo.args.Length;
                switch (argCount)
                {
                    case 0:
                        return string.Format("{0} (no args)", funcInfo.name);
                    case 1:
                        return string.Format("{0} (1 arg)", funcInfo.name);
                    default:
                        return string.Format("{0} ({1} args)", funcInfo.name, argCount);
                }
            }
        }
    }

    [global::System.Serializable, global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public partial class AddUrlViewModel : ViewModelBase
    {
        /// <summary>
        /// Empty until a stored URI is selected. updateHubSelection and updateReqHeaders read
        /// conInfo.Value, so they may only run after it holds a value.
        /// </summary>
        internal Microsoft.FSharp.Core.FSharpOption<ConnectionInfo> conInfo;
        internal string name;
        internal string currentClientMethod;
        internal int currentClientMethodArgCount;
        internal HubInfoSelection currentSelectedHub;
        internal bool openConnectionImmediately;
        internal bool canShowSubSelectionGrid;
        internal bool canShowRequestHeaderGrid;
        internal string selectedUri;
        internal int height;
        internal bool isLoadedFromDb;
        /// <summary>
        /// Stored URI history searched by the SelectedUri setter; each entry keeps its connection
        /// info as JSON text.
        /// </summary>
        internal IEnumerable<UriHistoryDTO> uriHistoryCollection;
        internal ObservableCollection<string> storedUris;
        internal ObservableCollection<Pair<string, string>> requestHeaders;
        internal ObservableCollection<HubInfoSelection> hubSelection;
        internal ObservableCollection<ClientMethodSelection> clientMethods;
        internal RelayCommand addClientMethodCommand;
        internal RelayCommand okCommand;
        internal RelayCommand newKeyPairCommand;
        internal RelayCommand showReqPanelCommand;
        internal RelayCommand goCommand;

        public RelayCommand NewKeyPairCommand
        {
            get
            {
                return this.newKeyPairCommand;
            }
        }

        public ObservableCollection<Pair<string, string>> ConnectionRequestHeaders
        {
            get
            {
                return this.requestHeaders;
            }
        }

        public bool CanShowSubSelectionGrid
        {
            get
            {
                return this.canShowSubSelectionGrid;
            }
            set
            {
                this.RaiseAndSetIfChanged<bool>(ref canShowSubSelectionGrid, value, "CanShowSubSelectionGrid");
            }
        }

        public bool CanShowRequestHeaderGrid
        {
            get
            {
                return this.canShowRequestHeaderGrid;
            }
            set
            {
                this.RaiseAndSetIfChanged<bool>(ref canShowRequestHeaderGrid, value, "CanShowRequestHeaderGrid");
            }
        }

        public RelayCommand ShowReqPanelCommand
        {
            get
            {
                return this.showReqPanelCommand;
            }
        }

        public ObservableCollection<string> StoredUris
        {
            get
            {
                return storedUris;
            }
        }

        public bool HasHubs
        {
            get
            {
                // Counts the hub names from SelectedHubs, so the hub list is enumerated again each
                // time this is read.
                return Microsoft.FSharp.Collections.SeqModule.Length<string>(SelectedHubs) > 0;
            }
        }

        public IEnumerable<string> SelectedHubs
        {
            get
            {
                var items = hubSelection;
                // PickedHubName picks the names out of hubSelection. The result is recomputed on
                // each enumeration, which is why updateHubSelection raises change notifications
                // for both SelectedHubs and HasHubs.
                return Microsoft.FSharp.Collections.SeqModule
                    .Choose<HubInfoSelection, string>(new global::Bootstrap.AddUrlDialog.PickedHubName(), items);

            }
        }

        public bool OpenConnectionImmediately
        {
            get
            {
                return openConnectionImmediately;
            }
            set
            {
                this.RaiseAndSetIfChanged<bool>(ref openConnectionImmediately, value, "OpenConnectionImmediately");
            }
        }

        public ObservableCollection<ClientMethodSelection> ClientMethods
        {
            get
            {
                return clientMethods;
            }
        }

        public ObservableCollection<HubInfoSelection> HubSelection
        {
            get
            {
                return hubSelection;
            }
        }

        public int Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.RaiseAndSetIfChanged<int>(ref height, value, "Height");
            }
        }

        public bool IsLoadedFromDb
        {
            get
            {
                return isLoadedFromDb;
            }
            set
            {
                this.RaiseAndSetIfChanged<bool>(ref this.isLoadedFromDb, value, "IsLoadedFromDb");
            }
        }

        public string SelectedUri
        {
            get
            {
                return selectedUri;
            }
            set
            {
                this.RaiseAndSetIfChanged<string>(ref selectedUri, value, "SelectedUri");
                // TryFind yields None, which is null here, when no history entry matches. The
                // setter then stops after storing the URI and leaves the connection, grids and
                // lists as they were.
                var found = Microsoft.FSharp.Collections.SeqModule.TryFind<UriHistoryDTO>(new global::Bootstrap.AddUrlDialog.UriMatcher(value), uriHistoryCollection);
                if (found == null)
                {
                    return;
                }
                var entry = found.Value;
                // Marks the dialog as loaded from history and opens both grids before connecting.
                IsLoadedFromDb = true;
                CanShowRequestHeaderGrid = true;
                CanShowSubSelectionGrid = true;
                var conInfoJson = entry.conInfo;
                // Only the stored request headers are reused. The hub list shown afterwards comes
                // from the new connection's serverInfo, not from the stored JSON.
                var jsonConInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ConnectionInfo>(conInfoJson);
                // Connects with the selected URI and the stored headers. StoredEventsSetter
                // receives the history entry, and only the first item of the returned tuple, the
                // ConnectionInfo, is kept.
                var conInfoReturn = HubPool.connect(selectedUri, jsonConInfo.reqHeaders, new global::Bootstrap.AddUrlDialog.StoredEventsSetter(entry));
                var ci = conInfoReturn.Item1;
                conInfo = Microsoft.FSharp.Core.FSharpOption<ConnectionInfo>.Some(ci);
                // These two calls must follow the assignment of conInfo, because both read
                // conInfo.Value.
                updateHubSelection();
                updateReqHeaders();
            }
        }

        public HubInfoSelection CurrentSelectedHub
        {
            get
            {
                return currentSelectedHub;
            }
            set
            {
                this.RaiseAndSetIfChanged<HubInfoSelection>(ref currentSelectedHub, value, "CurrentSelectedHub");
                // A change to the selected hub makes AddClientMethodCommand check again whether it
                // can run; the client method name and argument count setters do the same.
                addClientMethodCommand.RaiseCanExecuteChanged();
            }
        }

        public string CurrentClientMethod
        {
            get
            {
                return currentClientMethod;
            }
            set
            {
                RaiseAndSetIfChanged<string>(ref currentClientMethod, value, "CurrentClientMethod");
                addClientMethodCommand.RaiseCanExecuteChanged();
            }
        }

        public int CurrentClientMethodArgCount
        {
            get
            {
                return this.currentClientMethodArgCount;
            }
            set
            {
                RaiseAndSetIfChanged<int>(ref currentClientMethodArgCount, value, "CurrentClientMethodArgCount");
                addClientMethodCommand.RaiseCanExecuteChanged();
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.RaiseAndSetIfChanged<string>(ref name, value, "Name");
            }
        }

        public RelayCommand GoCommand
        {
            get
            {
                return this.goCommand;
            }
        }

        public RelayCommand OkCommand
        {
            get
            {
                return this.okCommand;
            }
        }

        public RelayCommand AddClientMethodCommand
        {
            get
            {
                return this.addClientMethodCommand;
            }
        }

        /// <summary>
        /// Rebuilds the hub list from the current connection's serverInfo, adding one
        /// HubInfoSelection per hub and skipping null entries. The grid is shown even when no hub
        /// is added.
        /// </summary>
        internal void updateHubSelection()
        {
            this.hubSelection.Clear();
            var dataSource = conInfo.Value.serverInfo;
            foreach (var hubInfo in dataSource)
            {
                if (hubInfo != null)
                {
                    this.hubSelection.Add(new HubInfoSelection(hubInfo));
                }
            }
            this.OnPropertyChanged("SelectedHubs");
            this.OnPropertyChanged("HasHubs");
            this.CanShowSubSelectionGrid = true;
        }

        internal void updateReqHeaders()
        {
            // Copies each header key and value into a Pair, in the order the header collection
            // enumerates them.
            var headers = conInfo.Value.reqHeaders;
            // The list is cleared first, so it holds only the headers of the connection loaded last.
            this.requestHeaders.Clear();
            foreach (var kvp in headers)
            {
                this.requestHeaders.Add(new Pair<string, string>(kvp.Key, kvp.Value));
            }
            // Raised in addition to the collection's own change events, so bindings to the
            // property itself also refresh.
            this.OnPropertyChanged("ConnectionRequestHeaders");
        }
    }
}
