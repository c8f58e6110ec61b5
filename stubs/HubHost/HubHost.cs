// Stand-in for a SignalR 2 server (no SignalR server package is served here): an HttpListener on
// 127.0.0.1 that speaks the SignalR 2 long-polling protocol the .NET client uses (negotiate,
// connect, start, send, poll, reconnect, abort) and serves the hub proxy script at <base>/hubs.
// It hosts one hub, "testHub", whose methods compute their answers from their arguments; Notify
// calls the caller's client method "notified" back. Tests start it in-process; a person starts it
// with: mono HubHost.exe <port>  (base URL http://127.0.0.1:<port>/signalr).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraviNo.Stubs
{
    public sealed class HubHost : IDisposable
    {
        /// <summary>
        /// A hub method: its parameter names and what it computes from the call.
        /// </summary>
        sealed class Method
        {
            public string[] Params;
            public Func<Call, JToken> Run;
        }

        /// <summary>
        /// One invocation: its arguments, the HTTP request it came with and the caller.
        /// </summary>
        sealed class Call
        {
            public JToken[] Args;
            public HttpListenerRequest Request;
            public Connection Caller;
        }

        sealed class Connection
        {
            readonly ConcurrentQueue<JToken> outbox = new ConcurrentQueue<JToken>();
            readonly SemaphoreSlim waiting = new SemaphoreSlim(0);
            public int MessageId;

            public void Add(JToken message)
            {
                outbox.Enqueue(message);
                waiting.Release();
            }

            /// <summary>
            /// Ends a waiting poll at once.
            /// </summary>
            public void Wake() => waiting.Release();

            /// <summary>
            /// The queued messages, waiting up to timeout for the first without holding a thread.
            /// </summary>
            public async Task<JArray> Take(int timeout)
            {
                var messages = new JArray();
                if (await waiting.WaitAsync(timeout).ConfigureAwait(false))
                    do
                        if (outbox.TryDequeue(out var message)) messages.Add(message);
                    while (waiting.Wait(0));
                return messages;
            }
        }

        public const string HubName = "testHub";

        static readonly Dictionary<string, Method> methods = new Dictionary<string, Method>(StringComparer.OrdinalIgnoreCase)
        {
            ["Ping"] = new Method { Params = new string[0], Run = c => "pong" },
            ["Echo"] = new Method { Params = new[] { "message" }, Run = c => c.Args[0] },
            ["Add"] = new Method { Params = new[] { "a", "b" }, Run = c => c.Args[0].Value<double>() + c.Args[1].Value<double>() },
            ["Describe"] = new Method
            {
                Params = new[] { "person" },
                Run = c => string.Format("{0} is {1} and likes {2}", c.Args[0]["name"], c.Args[0]["age"], string.Join(", ", c.Args[0]["likes"].Select(l => (string)l["what"])))
            },
            ["Collect"] = new Method { Params = new string[0], Run = c => new JArray(c.Args) },
            ["Fail"] = new Method { Params = new[] { "reason" }, Run = c => throw new InvalidOperationException((string)c.Args[0]) },
            ["Header"] = new Method { Params = new[] { "name" }, Run = c => c.Request.Headers[(string)c.Args[0]] },
            ["Cookie"] = new Method { Params = new[] { "name" }, Run = c => c.Request.Cookies[(string)c.Args[0]]?.Value },
            ["Notify"] = new Method
            {
                Params = new[] { "message", "times" },
                Run = c =>
                {
                    for (int i = 1; i <= c.Args[1].Value<int>(); i++)
                        c.Caller.Add(new JObject { ["H"] = HubName, ["M"] = "notified", ["A"] = new JArray(c.Args[0], i) });
                    return c.Args[1];
                }
            },
        };

        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();
        public string Url { get; }

        public HubHost(int port)
        {
            Url = string.Format("http://127.0.0.1:{0}/signalr", port);
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(() => accept());
        }

        public static void Main(string[] args)
        {
            using (var host = new HubHost(args.Length > 0 ? int.Parse(args[0]) : 8085))
            {
                Console.WriteLine("SignalR hub host stand-in at {0}; press Enter to stop.", host.Url);
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        async Task accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                handle(ctx);
            }
        }

        async void handle(HttpListenerContext ctx)
        {
            try
            {
                var path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                var action = path.Substring(path.LastIndexOf('/') + 1);
                var query = ctx.Request.QueryString;
                string body;
                switch (action)
                {
                    case "hubs":
                        reply(ctx, proxyScript(), "application/javascript");
                        return;
                    case "negotiate":
                        // The token and the id are the same plain GUID in this stub; SignalR's
                        // ConnectionToken instead carries the connection id with the user's name
                        // and is protected by the server, so a client cannot read or change it.
                        var id = Guid.NewGuid().ToString();
                        connections[id] = new Connection();
                        // A null KeepAliveTimeout tells the client that keep-alives are off, so no
                        // keep-alive messages ever arrive here, unlike a default SignalR 2 server,
                        // which sends them.
                        reply(ctx, new JObject
                        {
                            ["Url"] = "/signalr", ["ConnectionToken"] = id, ["ConnectionId"] = id, ["KeepAliveTimeout"] = null,
                            ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = 110.0, ["TryWebSockets"] = false,
                            ["ProtocolVersion"] = query["clientProtocol"] ?? "1.5", ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0,
                        }.ToString(Formatting.None));
                        return;
                }
                if (query["transport"] != "longPolling")
                {
                    ctx.Response.StatusCode = 400;
                    reply(ctx, "This host speaks long polling only.");
                    return;
                }
                var con = connections[query["connectionToken"]];
                switch (action)
                {
                    case "connect":
                        reply(ctx, new JObject { ["C"] = "0", ["S"] = 1, ["M"] = new JArray() }.ToString(Formatting.None));
                        return;
                    case "start":
                        reply(ctx, "{\"Response\":\"started\"}");
                        return;
                    case "poll":
                    case "reconnect":
                        // A poll that finds nothing returns an empty message list after at most 5
                        // seconds, where SignalR holds a long poll open for about the
                        // ConnectionTimeout it negotiated (110 seconds here).
                        var messages = await con.Take(5000).ConfigureAwait(false);
                        reply(ctx, new JObject { ["C"] = Interlocked.Increment(ref con.MessageId).ToString(), ["M"] = messages }.ToString(Formatting.None));
                        return;
                    case "send":
                        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                        reply(ctx, invoke(JObject.Parse(WebUtility.UrlDecode(body.Split('&').Single(p => p.StartsWith("data=")).Substring(5))), ctx.Request, con).ToString(Formatting.None));
                        return;
                    case "abort":
                        connections.TryRemove(query["connectionToken"], out _);
                        con.Wake();
                        reply(ctx, "");
                        return;
                }
                ctx.Response.StatusCode = 404;
                reply(ctx, "");
            }
            catch (Exception ex)
            {
                try
                {
                    ctx.Response.StatusCode = 500;
                    reply(ctx, ex.Message);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Runs a hub invocation; the result, or the error, goes back with the invocation's id and
        /// the state it carried.
        /// </summary>
        JObject invoke(JObject inv, HttpListenerRequest request, Connection caller)
        {
            var result = new JObject { ["I"] = inv["I"] };
            if (inv["S"] != null) result["S"] = inv["S"];
            if (!string.Equals((string)inv["H"], HubName, StringComparison.OrdinalIgnoreCase) || !methods.TryGetValue((string)inv["M"], out var method))
            {
                result["E"] = string.Format("'{0}' method could not be resolved on hub '{1}'.", inv["M"], inv["H"]);
                return result;
            }
            try
            {
                result["R"] = method.Run(new Call { Args = ((JArray)inv["A"] ?? new JArray()).ToArray(), Request = request, Caller = caller }) ?? JValue.CreateNull();
            }
            catch (Exception ex)
            {
                // The exception's own message goes back in E on every failure, while SignalR 2
                // sends it only when detailed errors are enabled and otherwise gives a generic
                // error text.
                result["E"] = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// The hub proxy script, in the shape SignalR 2 generates it.
        /// </summary>
        static string proxyScript()
        {
            var js = new StringBuilder();
            js.AppendLine("(function ($, window, undefined) {");
            js.AppendLine("    \"use strict\";");
            js.AppendLine("    $.hubConnection.prototype.createHubProxies = function () {");
            js.AppendLine("        var proxies = {};");
            js.AppendFormat("        proxies['{0}'] = this.createHubProxy('{0}'); \n", HubName);
            js.AppendFormat("        proxies['{0}'].client = {{ }};\n", HubName);
            js.AppendFormat("        proxies['{0}'].server = {{\n", HubName);
            foreach (var m in methods)
            {
                js.AppendFormat("            {0}: function ({1}) {{\n", char.ToLowerInvariant(m.Key[0]) + m.Key.Substring(1), string.Join(", ", m.Value.Params));
                js.AppendFormat("                return proxies['{0}'].invoke.apply(proxies['{0}'], $.merge([\"{1}\"], $.makeArray(arguments)));\n", HubName, m.Key);
                js.AppendLine("             },");
            }
            js.AppendLine("        };");
            js.AppendLine("        return proxies;");
            js.AppendLine("    };");
            js.AppendLine("}(window.jQuery, window));");
            return js.ToString();
        }

        static void reply(HttpListenerContext ctx, string text, string contentType = "application/json; charset=UTF-8")
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = contentType;
            ctx.Response.KeepAlive = false;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
