/*
 * Exercises the client's hub connection layer against the running test hub: discovery and URI
 * history in the add-URL dialog, starting and stopping connections through HubPool, state changes
 * written to the log, captured HTTP traffic and hub invocations, the proxy script tab, and the
 * cookie container. Collect subscribes a list to Logger messages of one type and returns the
 * subscription, which must be disposed to stop collecting. WaitFor polls until a condition holds,
 * because the tests expect messages to reach listeners some time after the action that caused
 * them. Other test classes reuse Collect, WaitFor and ConnectedHub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BraviNo.Tresi;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.FSharp.Core;
using Xunit;

namespace BraviNo.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// The list is locked on every add because listeners can run on other threads while a test
        /// reads the same list under that lock; returning null supplies F#'s unit value.
        /// </summary>
        internal static IDisposable Collect<T>(List<T> into) =>
            Logger.listen(FSharpFunc<T, Unit>.FromConverter(x => { lock (into) into.Add(x); return null; }));

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls at most 100 times with 100 ms sleeps, about ten seconds, and stops early once
            // the condition holds; the assertion evaluates the condition again, so a timeout fails
            // the test rather than passing silently.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Discovers, connects and hands back the host's hub with its proxy, as the project tree and
        /// the connect command do.
        /// </summary>
        internal static HubInfo ConnectedHub()
        {
            // Only the first item of the tuple returned by connect, the connection info, is used.
            var conInfo = HubPool.connect(TestEnvironment.HubUrl, null, null).Item1;
            conInfo.CreateProxies();
            HubPool.start(conInfo.url);
            // Single throws unless the host exposes exactly one hub, so this helper assumes a
            // single-hub test host.
            return conInfo.serverInfo.Single();
        }

        [Fact]
        public void DiscoverDialogListsTheHubsStoresTheEntryAndReconnectsFromHistory()
        {
            var url = TestEnvironment.HubUrl;
            var handedOn = new List<ExploreJSProxyMessage>();
            var dialog = new AddUrlViewModel { Name = url };
            // Adding a key pair first creates the header row that index 0 refers to below.
            dialog.NewKeyPairCommand.Execute(null);
            dialog.ConnectionRequestHeaders[0].Key = "X-Team";
            dialog.ConnectionRequestHeaders[0].Value = "blue";
            dialog.GoCommand.Execute(null);
            var hub = Assert.Single(dialog.HubSelection);
            // The entry's name carries the method count of the hub, nine for the test hub.
            Assert.Equal("testHub (9 methods)", hub.Name);
            // OK stays disabled until a hub is selected, which the next lines do.
            Assert.False(dialog.OkCommand.CanExecute(null));
            hub.IsSelected = true;
            dialog.CurrentSelectedHub = hub;
            dialog.CurrentClientMethod = "notified";
            // The registered client method gets two arguments, which later show up in the
            // connection info named arg1 and arg2.
            dialog.CurrentClientMethodArgCount = 2;
            dialog.AddClientMethodCommand.Execute(null);
            // OK hands the connection on as an ExploreJSProxyMessage through Logger, so the
            // listener must be attached before OkCommand runs.
            using (Collect(handedOn))
            {
                dialog.OkCommand.Execute(null);
                WaitFor(() => handedOn.Count == 1);
            }

            var conInfo = Assert.Single(handedOn).ConInfo;
            Assert.Equal(url, conInfo.url);
            Assert.Equal("blue", conInfo.reqHeaders["X-Team"]);
            Assert.Equal(new[] { "arg1", "arg2" }, conInfo.serverInfo.Single().events.Single(e => e.name == "notified").args);
            Assert.Contains(url, Data.allUriHistory.Select(h => h.uri));

            // A fresh dialog reads the stored URIs, so the entry written by OK above must already
            // be saved.
            var again = new AddUrlViewModel();
            Assert.Contains(url, again.StoredUris);
            again.SelectedUri = url;
            again.SelectedUri = url;
            // Selecting a stored URI reloads its header and client method from history instead of
            // discovering again.
            Assert.True(again.IsLoadedFromDb);
            Assert.Equal("blue", again.ConnectionRequestHeaders.Single().Value);
            Assert.Equal("notified", again.HubSelection.Single().HubInfo.events.Single().name);
        }

        [Fact]
        public void ConnectsAndDisconnectsTheActiveConnectionAndTracesToTheLog()
        {
            var log = new List<Log>();
            HubInfo hub;
            using (Collect(log))
            {
                hub = ConnectedHub();
                var url = HubPool.getLastActiveConnection().url;
                Assert.True(HubPool.isConnected(url));
                // Tracing at every level makes the connection report its messages, which reach the
                // log as the OnMessage lines checked at the end.
                HubPool.getLastActiveConnection().Connection.SetupTrace(TraceLevels.All);
                Client.invoke("Ping", hub.proxy, new Tuple<string, string>[0]);
                HubPool.stop(url);
                Assert.False(HubPool.isConnected(url));
                // stop has returned, but the state change entry may arrive later, so the test
                // waits for it before disposing the listener.
                WaitFor(() => { lock (log) return log.Any(l => l.ToString().Contains("Connected -> Disconnected")); });
            }
            var lines = log.Select(l => l.ToString()).ToList();
            Assert.Contains(lines, l => l.Contains("Connecting -> Connected"));
            Assert.Contains(lines, l => l.Contains("Connected -> Disconnected"));
            Assert.Contains(lines, l => l.Contains("OnMessage("));
        }

        [Fact]
        public void RawHttpInvocationsResultsAndClientCallsReachTheListeners()
        {
            var requests = new List<HttpRequestMessage>();
            var responses = new List<HttpResponseMessage>();
            var invocations = new List<HubInvocation2>();
            var results = new List<HubResult2>();
            var clientCalls = new List<HubInvocation>();
            using (Collect(requests))
            using (Collect(responses))
            using (Collect(invocations))
            using (Collect(results))
            using (Collect(clientCalls))
            {
                var hub = ConnectedHub();
                // Earlier connections' captures may still be publishing, so count this one's only.
                var token = Uri.EscapeDataString(HubPool.getLastActiveConnection().Connection.ConnectionToken);
                // The token is matched in escaped form because it is compared against the raw
                // query string, which carries it URL-encoded.
                bool Ours(Uri uri, string path) => uri.AbsolutePath.EndsWith(path) && uri.Query.Contains(token);
                // Each tuple is a parameter script and its parameter name; Notify returns its
                // times argument, 2 here, and the server calls notified once per time, giving the
                // two client calls awaited below.
                Assert.Equal(2L, Convert.ToInt64(Client.invoke("Notify", hub.proxy, new[] { Tuple.Create("'hello'", "message"), Tuple.Create("2", "times") })));
                WaitFor(() => { lock (clientCalls) return clientCalls.Count == 2; });
                // Calls made together just before the disconnect are still queued for the capture when it closes.
                Parallel.For(0, 30, i => Client.invoke("Echo", hub.proxy, new[] { Tuple.Create("'again'", "message") }));
                HubPool.stop(HubPool.getLastActiveConnection().url);
                WaitFor(() => { lock (requests) lock (responses) return requests.Any(r => Ours(r.RequestUri, "/abort"))
                    && responses.Count(r => Ours(r.RequestMessage.RequestUri, "/send")) == 31; });
            }
            // The capture may still be publishing the connection's last responses.
            lock (requests) lock (responses)
            {
                Assert.Contains(requests, r => r.RequestUri.AbsolutePath.EndsWith("/send") && r.Method == HttpMethod.Post);
                Assert.Contains(requests, r => r.RequestUri.AbsolutePath.EndsWith("/start"));
                Assert.Contains(responses, r => r.StatusCode == HttpStatusCode.OK);
            }
            var invocation = Assert.Single(invocations, i => i.Method == "Notify");
            Assert.Equal("hello", (string)invocation.Args[0]);
            // Both sides are sorted because results can arrive in a different order from their
            // invocations; every callback id must have exactly one result.
            Assert.Equal(invocations.Select(i => i.CallbackId).OrderBy(id => id), results.Select(r => r.Id).OrderBy(id => id));
            Assert.All(clientCalls, c => Assert.Equal("notified", c.Method));
            // The second argument of the notified calls counts up, 1 then 2, for the two times
            // requested.
            Assert.Equal(new[] { 1, 2 }, clientCalls.Select(c => (int)c.Args[1]));
        }

        [Fact]
        public void ProxyScriptTabShowsAndExportsTheScript()
        {
            var conInfo = HubPool.connect(TestEnvironment.HubUrl, null, null).Item1;
            var tab = new JsEditorViewModel(conInfo);
            Assert.Contains("createHubProxy('testHub')", tab.JsDocument.Text);
            var file = Path.GetTempFileName();
            tab.exportJs(file);
            // The exported file holds exactly the proxy script held by the connection info.
            Assert.Equal(conInfo.proxyScript, File.ReadAllText(file));
        }

        [Fact]
        public void ACookieGoesIntoTheContainerOnlyWhenNoEqualOneIsThere()
        {
            var con = new HubCon("http://127.0.0.1:1/signalr", null);
            Assert.True(con.addCookie(new Cookie("id", "7", "/", "127.0.0.1")));
            // Adding an equal cookie a second time is refused and returns false.
            Assert.False(con.addCookie(new Cookie("id", "7", "/", "127.0.0.1")));
            Assert.True(Bootstrap.ConnectionEvents.HasMatchingCookie(con, "id", "7", "127.0.0.1", "/", null));
            Assert.False(Bootstrap.ConnectionEvents.HasMatchingCookie(con, "id", "8", "127.0.0.1", "/", null));
            // The name comparison is case sensitive: "ID" does not match the stored "id".
            Assert.False(Bootstrap.ConnectionEvents.HasMatchingCookie(con, "ID", "7", "127.0.0.1", "/", null));
        }
    }
}
