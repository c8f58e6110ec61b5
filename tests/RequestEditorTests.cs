/*
 * Runs single hub methods through the request editor and checks what it shows, saves and reopens
 * requests, checks client dispatch for each argument count, and checks the timeline's down arrow.
 * Editor fills the parameter scripts by position, runs the request and waits for it, then checks
 * that the call is no longer in progress, so each result read afterwards is final.
 */
using System;
using System.IO;
using System.Linq;
using BraviNo.Tresi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraviNo.Tests
{
    public class RequestEditorTests
    {
        static RequestEditorViewModel Editor(HubInfo hub, string method, params string[] scripts)
        {
            var editor = new RequestEditorViewModel(TestEnvironment.HubUrl, hub, hub.data.Single(m => m.name == method));
            for (int i = 0; i < scripts.Length; i++) editor.Parameters[i].Script = scripts[i];
            editor.run().Wait();
            Assert.False(editor.IsCallInProgress);
            return editor;
        }

        [Fact]
        public void RunShowsWhatTheServerComputedOrTheErrorInRed()
        {
            var hub = ConnectionTests.ConnectedHub();
            var ping = Editor(hub, "Ping");
            Assert.True(ping.MethodHasNoArguments);
            // The response is shown as JSON, so the string result keeps its quotes.
            Assert.Equal("\"pong\"", ping.ResponseDocument.Text);
            Assert.Equal("Green", ping.StatusColor);
            Assert.EndsWith(" ms", ping.ResponseElapsed);

            // A parameter script can assign to a name, as in "b = 3.5"; its value is still passed,
            // giving 2 + 3.5 = 5.5.
            Assert.Equal(5.5, (double)JToken.Parse(Editor(hub, "Add", "2", "b = 3.5").ResponseDocument.Text));

            // A Flux object gets its fields by assignment, and Item(0) and Item(1) on likes create
            // the list's elements in order.
            var person = "person = Flux()\nperson.name = 'Ann'\nperson.age = 7\nperson.likes.Item(0).what = 'tea'\nperson.likes.Item(1).what = 'maps'";
            Assert.Equal("\"Ann is 7 and likes tea, maps\"", Editor(hub, "Describe", person).ResponseDocument.Text);

            // "1 +" is an incomplete script, so the error shows in red with some text.
            var scriptError = Editor(hub, "Echo", "1 +");
            Assert.Equal("Red", scriptError.StatusColor);
            Assert.NotEmpty(scriptError.ResponseDocument.Text);

            var serverError = Editor(hub, "Fail", "'out of paper'");
            Assert.Equal("Red", serverError.StatusColor);
            // A server error is shown as its plain message, without JSON quotes.
            Assert.Equal("out of paper", serverError.ResponseDocument.Text);
        }

        [Fact]
        public void SavedRequestsOpenWithTheirScripts()
        {
            var hub = HubPool.connect(TestEnvironment.HubUrl, null, null).Item1.serverInfo.Single();
            var add = hub.data.Single(m => m.name == "Add");
            var editor = new RequestEditorViewModel(TestEnvironment.HubUrl, hub, add);
            editor.Parameters[0].Script = "40";
            editor.Parameters[1].Script = "b = 2";
            var file = Path.GetTempFileName();
            editor.saveRequest(file);
            var reopened = new RequestEditorViewModel(TestEnvironment.HubUrl, hub, add);
            reopened.openRequest(file);
            // Reopening restores each script to the parameter at the same position.
            Assert.Equal(new[] { "40", "b = 2" }, reopened.Parameters.Select(p => p.Script));
        }
    }

    public class ClientDispatchTests
    {
        [Fact]
        public void EachArgumentCountUpToTenReachesTheMethodInOrderAndElevenIsRefused()
        {
            var hub = ConnectionTests.ConnectedHub();
            for (int count = 0; count <= 10; count++)
            {
                // For count 3 the scripts are 10, 20 and 30 named a1 to a3, and Collect must
                // return them in that order.
                var scripts = Enumerable.Range(1, count).Select(i => Tuple.Create((i * 10).ToString(), "a" + i)).ToArray();
                var received = (JArray)Client.invoke("Collect", hub.proxy, scripts);
                Assert.Equal(Enumerable.Range(1, count).Select(i => i * 10), received.Select(t => (int)t));
            }
            var eleven = Enumerable.Range(1, 11).Select(i => Tuple.Create("1", "a" + i)).ToArray();
            // Eleven arguments are refused with an Exception carrying exactly this message.
            Assert.Equal("Argument count too long", Assert.Throws<Exception>(() => Client.invoke("Collect", hub.proxy, eleven)).Message);
        }
    }

    public class HubEditorTests
    {
        [Fact]
        public void TheDownArrowPointsAtItsTimeWithItsLabelAndColour()
        {
            var at = new DateTime(2026, 12, 13, 10, 0, 0);
            // IncomingArrow takes the arrow's end height as an F# ref cell and returns a function
            // from time, label and colour to an arrow; this one is vertical and points down to
            // height 40 at the time's axis value.
            var arrow = new Bootstrap.TimelineArrows.IncomingArrow(new Microsoft.FSharp.Core.FSharpRef<double>(40.0)).Invoke(Tuple.Create(at, "Response", OxyPlot.OxyColors.DarkOrange));
            Assert.Equal(OxyPlot.Axes.DateTimeAxis.ToDouble(at), arrow.EndPoint.X);
            Assert.Equal(arrow.StartPoint.X, arrow.EndPoint.X);
            Assert.Equal(40.0, arrow.EndPoint.Y);
            Assert.True(arrow.StartPoint.Y > arrow.EndPoint.Y);
            Assert.Equal("Response", arrow.Text);
            Assert.Equal(OxyPlot.OxyColors.DarkOrange, arrow.Color);
        }
    }
}
