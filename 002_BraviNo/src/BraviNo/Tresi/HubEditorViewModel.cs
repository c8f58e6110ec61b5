/*
 * The view model of a hub tab, with its view's selection handlers. The constructor builds method
 * and event trees from HubInfo, creates the documents and a timeline plot, and subscribes through
 * Logger to invocations, client calls and results. An invocation of this hub becomes a child of
 * its method node. A result is matched to the first pending invocation with the same callback id;
 * it updates the elapsed-time summary and the state variables. A client call becomes a message
 * under its event node, which is created if unknown. The HubEditorView sinks switch between the
 * data tabs and the request/response display as tree and list selections change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;

namespace BraviNo.Tresi
{
    public partial class HubEditorViewModel
    {
        /// <summary>
        /// The hub's methods and client events as trees, empty documents and timeline, and the
        /// subscriptions to what the connection sends and receives for this hub.
        /// </summary>
        public HubEditorViewModel(string url, HubInfo hubInfo)
        {
            this.url = url;
            this.hubInfo = hubInfo;
            start = DateTime.Now;
            eventCallSummary = new EventCallSummary();
            reqArgs = new ObservableCollection<Argument>();
            eventLimit = 100;
            eventsTree = new ObservableCollection<HubEventItem>(hubInfo.events.Select(e => new HubEventItem { EventName = e.name, HubName = hubInfo.hubName }));
            methodsTree = new ObservableCollection<HubMethodViewModel>(hubInfo.data.Select(m => new HubMethodViewModel { Name = m.name, DisplayName = m.name, FunctionInfo = m }));
            stateVariables = new ObservableCollection<HubStateVar>();
            doc = new TextDocument();
            reqDoc = new TextDocument();
            respDoc = new TextDocument();
            timelinePoints = new System.Collections.Generic.List<DatePoint>();
            plot = new PlotModel { Title = hubInfo.hubName };
            plot.Axes.Add(new DateTimeAxis { Position = AxisPosition.Bottom, StringFormat = "HH:mm:ss" });
            // The left axis is fixed to the range 0 to 60 and hidden.
            plot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, Maximum = 60, IsAxisVisible = false });
            // The series is built over timelinePoints, which is created empty just above.
            plot.Series.Add(AvePlot.lineOver(timelinePoints, null));
            foldingUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            messageDownArrowBuilder = getMessageDownArrow();
            messageUpArrowBuilder = getMessageUpArrow();
            closeCommand = new RelayCommand(_ => Dispose());
            // Each handler is wrapped by Logger.WrapForDispatch before listening, and returns null
            // as the F# Unit; the disposables hold the subscriptions.
            hubInvokeDisposable = new CompositeDisposable(
                Logger.listen(Logger.WrapForDispatch(FSharpFunc<HubInvocation2, Unit>.FromConverter(inv => { onInvocation(inv); return null; }))),
                Logger.listen(Logger.WrapForDispatch(FSharpFunc<HubInvocation, Unit>.FromConverter(call => { onClientCall(call); return null; }))));
            hubResultDisposable = Logger.listen(Logger.WrapForDispatch(FSharpFunc<HubResult2, Unit>.FromConverter(r => { onResult(r); return null; })));
        }

        /// <summary>
        /// Hub names match ignoring case, so "chatHub" and "ChatHub" are the same hub.
        /// </summary>
        bool isThisHub(string hub) => string.Equals(hub, hubInfo.hubName, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// An invocation of this hub goes under its method and onto the timeline.
        /// </summary>
        internal void onInvocation(HubInvocation2 inv)
        {
            if (!isThisHub(inv.Hub)) return;
            var method = methodsTree.FirstOrDefault(m => string.Equals(m.name, inv.Method, StringComparison.OrdinalIgnoreCase));
            // Invocations of methods missing from HubInfo are dropped, whereas unknown client
            // events are added in onClientCall.
            if (method == null) return;
            var item = new InvocationItem { req = inv, Time = inv.dt, hubName = inv.Hub, eventName = inv.Method };
            // Gives a label such as "14:03:07.250 #3": the time with milliseconds and the callback
            // id.
            item.Name = item.DisplayName = string.Format("{0:HH:mm:ss.fff} #{1}", inv.dt, inv.CallbackId);
            method.children.Add(item);
            item.Parent = method;
            addInvocationToTimeline(item);
        }

        /// <summary>
        /// A result is matched by id to its invocation; its elapsed time counts in the call
        /// summary and the state it carries fills the state list.
        /// </summary>
        internal void onResult(HubResult2 result)
        {
            // Only invocations whose result is still null are candidates, searched in tree order;
            // a result with no match is ignored.
            var item = methodsTree.SelectMany(m => m.children.OfType<InvocationItem>()).FirstOrDefault(i => i.result == null && i.req.CallbackId == result.Id);
            if (item == null) return;
            item.Response = result;
            addHubResultToTimeline(result);
            // Milliseconds from the invocation's time to the result's time.
            var elapsed = (result.dt - item.Time).TotalMilliseconds;
            totalCalls += 1;
            totalElapsed += elapsed;
            // The first call seeds the minimum, because minElapsed starts at 0 and Math.Min would
            // keep 0; elapsed 120 then 80 gives minimum 80, maximum 120 and average 100.
            minElapsed = totalCalls == 1 ? elapsed : Math.Min(minElapsed, elapsed);
            maxElapsed = Math.Max(maxElapsed, elapsed);
            eventCallSummary.TotalCalls = totalCalls;
            eventCallSummary.Minimum = minElapsed;
            eventCallSummary.Maximum = maxElapsed;
            // totalCalls was just incremented, so the division is never by zero.
            eventCallSummary.Average = totalElapsed / totalCalls;
            if (result.State != null)
                foreach (var s in result.State) setState(s.Key, s.Value.ToString(Formatting.Indented), result.dt);
        }

        /// <summary>
        /// Running totals behind eventCallSummary; all start at 0 and only grow per matched result.
        /// </summary>
        double totalCalls, totalElapsed, minElapsed, maxElapsed;

        void setState(string name, string json, DateTime dt)
        {
            // State names match case-sensitively, unlike hub names; a known name is overwritten
            // with the latest value and time.
            var state = stateVariables.FirstOrDefault(v => v.name == name);
            if (state == null)
            {
                state = new HubStateVar { hubName = hubInfo.hubName, Name = name };
                stateVariables.Add(state);
            }
            state.dt = dt;
            state.JsonValue = json;
            state.DisplayName = name + " = " + json;
        }

        /// <summary>
        /// A call of one of this hub's client methods goes under its event and onto the timeline.
        /// </summary>
        internal void onClientCall(HubInvocation call)
        {
            if (!isThisHub(call.Hub)) return;
            var evt = eventsTree.FirstOrDefault(e => string.Equals(e.eventName, call.Method, StringComparison.OrdinalIgnoreCase));
            // An event missing from HubInfo gets its own node on its first call.
            if (evt == null)
            {
                evt = new HubEventItem { EventName = call.Method, HubName = call.Hub };
                eventsTree.Add(evt);
            }
            // Null Args are treated as a call with no arguments.
            var msg = getMsg(call.Args ?? new Newtonsoft.Json.Linq.JToken[0]);
            evt.children.Add(msg);
            msg.Parent = evt;
            // The node label counts its calls, e.g. "addMessage (3)" after the third call.
            evt.DisplayName = string.Format("{0} ({1})", evt.eventName, evt.children.Count);
            addMessageToTimeline(msg);
            // State from a client call is stamped with the message's timestamp.
            if (call.State != null)
                foreach (var s in call.State) setState(s.Key, s.Value.ToString(Formatting.Indented), msg.Timestamp);
        }
    }

    public static partial class HubEditorView
    {
        /// <summary>
        /// Every handler reaches the view model through the root's DataContext, which must be a
        /// HubEditorViewModel or the cast throws.
        /// </summary>
        static HubEditorViewModel viewModel(FSharpx.TypeProviders.XamlProvider.XamlFile editor) => (HubEditorViewModel)editor.Root.DataContext;

        /// <summary>
        /// Shows the data tabs, or the request and response of an invocation.
        /// </summary>
        static void showInvocation(FSharpx.TypeProviders.XamlProvider.XamlFile editor, bool invocation)
        {
            // The two areas exclude each other: one is visible and the other collapsed.
            editor.GetChild("dataDisplayContainer").Visibility = invocation ? Visibility.Visible : Visibility.Collapsed;
            editor.GetChild("tabbedContent").Visibility = invocation ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Shows text in the data document.
        /// </summary>
        static void showData(FSharpx.TypeProviders.XamlProvider.XamlFile editor, string text)
        {
            showInvocation(editor, false);
            viewModel(editor).doc.Text = text;
            // Signals a change of the Document property so that bound views re-read the text just
            // set.
            viewModel(editor).OnPropertyChanged("Document");
        }

        internal sealed partial class EventsTreeSink
        {
            public override Unit Invoke(RoutedPropertyChangedEventArgs<object> args)
            {
                // Only message items show data; selecting an event node itself leaves the display
                // as it was.
                if (args.NewValue is MessageItem msg) showData(editor, msg.Text);
                return null;
            }
        }

        internal sealed partial class StateTreeSink
        {
            public override Unit Invoke(RoutedPropertyChangedEventArgs<object> args)
            {
                if (args.NewValue is HubStateVar state) showData(editor, state.JsonValue);
                return null;
            }
        }

        internal sealed partial class ArgListSink
        {
            public override Unit Invoke(System.Windows.Controls.SelectionChangedEventArgs args)
            {
                // Only the first newly selected argument is used; a pure deselection changes
                // nothing.
                if (args.AddedItems.Count > 0) viewModel(editor).SelectedArgument = (Argument)args.AddedItems[0];
                return null;
            }
        }

        internal sealed partial class MethodTreeSink
        {
            /// <summary>
            /// An invocation shows its arguments, named as the method's parameters, and its
            /// response.
            /// </summary>
            public override Unit Invoke(RoutedPropertyChangedEventArgs<object> args)
            {
                // Only invocation nodes respond; selecting a method node does nothing.
                if (!(args.NewValue is InvocationItem item)) return null;
                showInvocation(editor, true);
                var func = FindFunction(hubInfo, item.eventName);
                vm.reqArgs.Clear();
                var values = item.req.Args ?? new Newtonsoft.Json.Linq.JToken[0];
                for (int i = 0; i < values.Length; i++)
                    vm.reqArgs.Add(new Argument(func != null && i < func.args.Length ? func.args[i] : "arg" + (i + 1), values[i].ToString(Formatting.Indented)));
                vm.SelectedArgument = vm.reqArgs.FirstOrDefault();
                // An invocation still without a result shows an empty response.
                vm.respDoc.Text = item.result == null ? "" : JsonConvert.SerializeObject(item.result, Formatting.Indented);
                ((ICSharpCode.AvalonEdit.TextEditor)editor.GetChild("responseDoc")).Document = vm.respDoc;
                return null;
            }
        }
    }
}
