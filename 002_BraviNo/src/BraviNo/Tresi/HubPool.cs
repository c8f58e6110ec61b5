using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Bootstrap;
using BraviNo.Tresi.DataAccess;
using FSharpx.Collections.Mutable;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraviNo.Tresi
{
    /// <summary>
    /// One connection per discovered URL; the last one made or started is the active one.
    /// </summary>
    public static class HubPool
    {
        public sealed class PooledConnection
        {
            public string url = "";
            public HubCon Connection;
            public ConnectionInfo ConnectionInfo;
        }

        static readonly Dictionary<string, PooledConnection> pool = new Dictionary<string, PooledConnection>();
        static PooledConnection lastActive = new PooledConnection();

        public static PooledConnection getLastActiveConnection() => lastActive;

        public static PooledConnection getConnection(string url)
        {
            lock (pool)
                return pool.TryGetValue(url, out var found) ? found : null;
        }

        /// <summary>
        /// Reads the server's hub proxy script at url/hubs, with headers sent along, and learns its
        /// hubs and their methods; setup may still change the result (such as the client methods
        /// stored with a history entry). The connection to url is made anew, not started.
        /// </summary>
        public static Tuple<ConnectionInfo, HubCon> connect(string url, Dictionary<string, string> headers, FSharpFunc<ConnectionInfo, Unit> setup)
        {
            headers = headers ?? new Dictionary<string, string>();
            string script;
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                foreach (var h in headers) web.Headers[h.Key] = h.Value;
                script = web.DownloadString(url.TrimEnd('/') + "/hubs");
            }
            var conInfo = new ConnectionInfo { url = url, reqHeaders = headers, proxyScript = script, serverInfo = parseProxyScript(script) };
            if (setup != null) setup.Invoke(conInfo);
            var con = new PooledConnection { url = url, Connection = new HubCon(url, headers), ConnectionInfo = conInfo };
            lock (pool)
            {
                if (pool.TryGetValue(url, out var old)) old.Connection.Stop();
                pool[url] = con;
            }
            lastActive = con;
            return Tuple.Create(conInfo, con.Connection);
        }

        static readonly Regex hubPattern = new Regex(@"proxies\[['""]([^'""]+)['""]\]\s*=\s*this\.createHubProxy\(['""]([^'""]+)['""]\)");
        static readonly Regex methodPattern = new Regex(@"(\w+)\s*:\s*function\s*\(([^)]*)\)\s*\{\s*return\s+proxies\[['""]([^'""]+)['""]\]\.invoke\.apply\(\s*proxies\[['""][^'""]+['""]\]\s*,\s*\$\.merge\(\s*\[\s*['""]([^'""]+)['""]");

        /// <summary>
        /// The hubs of a SignalR 2 hub proxy script, each with its server methods (the names the
        /// server answers to) and their parameter names, in the script's order.
        /// </summary>
        internal static HubInfo[] parseProxyScript(string script)
        {
            var hubs = hubPattern.Matches(script).Cast<Match>()
                .Select(m => new HubInfo { hubName = m.Groups[2].Value }).ToList();
            foreach (var hub in hubs)
                hub.data = methodPattern.Matches(script).Cast<Match>()
                    .Where(m => string.Equals(m.Groups[3].Value, hub.hubName, StringComparison.OrdinalIgnoreCase))
                    .Select(m => new FunctionInfo
                    {
                        name = m.Groups[4].Value,
                        args = m.Groups[2].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToArray()
                    }).ToArray();
            return hubs.ToArray();
        }

        internal static void createProxies(ConnectionInfo conInfo)
        {
            var con = getConnection(conInfo.url);
            foreach (var hub in conInfo.serverInfo)
            {
                hub.proxy = hub.proxy ?? new Proxy();
                hub.proxy.hub = con.Connection.CreateHubProxy(hub.hubName);
                foreach (var e in hub.events) hub.proxy.hub.Subscribe(e.name);
            }
        }

        /// <summary>
        /// Starts the connection of url, making it the active one; it waits until started.
        /// </summary>
        public static void start(string url)
        {
            var con = getConnection(url);
            var client = new TresiHttpClient2();
            var hubCon = con.Connection;
            Action ended = null;
            ended = () =>
            {
                client.httpBuffer.canContinue = false;
                hubCon.Closed -= ended;
            };
            hubCon.Closed += ended;
            hubCon.Start(client).Wait();
            lastActive = con;
        }

        public static void stop(string url)
        {
            getConnection(url)?.Connection.Stop();
        }

        /// <summary>
        /// Makes the connection of url again, with the stored settings, keeping its hubs' proxies;
        /// a started connection starts again.
        /// </summary>
        public static void restart(string url)
        {
            var con = getConnection(url);
            var wasStarted = con.Connection.State != ConnectionState.Disconnected;
            con.Connection.Stop();
            con.Connection = new HubCon(url, con.ConnectionInfo.reqHeaders);
            if (con.ConnectionInfo.serverInfo.Any(h => h.proxy != null)) createProxies(con.ConnectionInfo);
            if (wasStarted) start(url);
        }

        public static bool isConnected(string url)
        {
            var con = getConnection(url);
            return con != null && con.Connection.State == ConnectionState.Connected;
        }
    }

    /// <summary>
    /// Tresi's hub connection: it carries the stored headers, cookies, credentials, client
    /// certificate and proxy, logs its state, and publishes what it sends and receives.
    /// </summary>
    public class HubCon : HubConnection
    {
        public HubCon(string url, IDictionary<string, string> headers) : base(url, false)
        {
            foreach (var h in headers ?? new Dictionary<string, string>()) Headers[h.Key] = h.Value;
            CookieContainer = new CookieContainer();
            applyStoredSettings();
            StateChanged += new ConnectionEvents.LogStateChange().Invoke;
            Error += new ConnectionEvents.LogErrorHandler().Invoke;
            ConnectionSlow += new ConnectionEvents.LogSlowConnection().Invoke;
            Reconnected += new ConnectionEvents.LogReconnected().Invoke;
        }

        /// <summary>
        /// What the settings editors stored: headers, cookies, credentials, certificate, proxy.
        /// </summary>
        void applyStoredSettings()
        {
            foreach (var h in new HttpHeadersDAO().allHeaders)
                if (!string.IsNullOrWhiteSpace(h.Name)) Headers[h.Name] = h.Value;
            var uri = new Uri(Url);
            foreach (var c in new CookieDAO().allCookies)
                addCookie(new Cookie(c.Name, c.Value, string.IsNullOrEmpty(c.Path) ? "/" : c.Path, string.IsNullOrEmpty(c.Domain) ? uri.Host : c.Domain));
            if (Store.setting("sendCredentials") == "true")
                Credentials = AuthEditorViewModel.storedCredential();
            var thumbprint = Store.setting("certThumbprint");
            if (thumbprint != "")
            {
                var cert = new CertDAO().search<string>((System.Security.Cryptography.X509Certificates.StoreName)Enum.Parse(typeof(System.Security.Cryptography.X509Certificates.StoreName), Store.setting("certStoreName")),
                    (System.Security.Cryptography.X509Certificates.StoreLocation)Enum.Parse(typeof(System.Security.Cryptography.X509Certificates.StoreLocation), Store.setting("certStoreLocation")),
                    thumbprint, System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint, false);
                if (cert != null) AddClientCertificate(cert);
            }
            if (SoftwareUpdateBoss.useProxy())
                Proxy = new WebProxy(NetworkProxy.proxyUrl, true) { Credentials = new NetworkCredential(NetworkProxy.proxyUser, NetworkProxy.proxyPass, NetworkProxy.proxyDomain) };
        }

        /// <summary>
        /// Puts the cookie into the container unless an equal one is there already.
        /// </summary>
        internal bool addCookie(Cookie c)
        {
            if (ConnectionEvents.HasMatchingCookie(this, c.Name, c.Value, c.Domain, c.Path, null)) return false;
            CookieContainer.Add(c);
            return true;
        }

        /// <summary>
        /// Sends the client's trace at level to the log.
        /// </summary>
        public void SetupTrace(TraceLevels level)
        {
            TraceLevel = level;
            TraceWriter = new LogWriter();
        }

        sealed class LogWriter : StringWriter
        {
            public override void WriteLine(string value) => Logger.log(Log.NewInfo(value));
        }

        public override Task Send(string data)
        {
            new ConnectionEvents.BroadcastAction(this, data).Invoke();
            return base.Send(data);
        }

        protected override void OnMessageReceived(JToken message)
        {
            new ConnectionEvents.DetectClientCallsAction(this, message).Invoke();
            base.OnMessageReceived(message);
        }

        /// <summary>
        /// Publishes a hub result (with an id) as a HubResult2, and a call of a client method (with
        /// a hub and a method) as a HubInvocation.
        /// </summary>
        internal void detectClientCalls(JToken msg)
        {
            if (msg is JObject o && o["P"] == null && o["I"] != null)
            {
                var result = o.ToObject<HubResult2>(JsonSerializer);
                result.dt = DateTime.Now;
                Logger.send(result);
            }
            else if (msg is JObject call && call["H"] != null && call["M"] != null)
                Logger.send(call.ToObject<HubInvocation>(JsonSerializer));
        }

        /// <summary>
        /// Publishes a hub invocation the connection sends as a HubInvocation2.
        /// </summary>
        internal void broadcastReq(string data)
        {
            HubInvocation2 inv;
            try
            {
                inv = JsonConvert.DeserializeObject<HubInvocation2>(data);
            }
            catch (JsonException)
            {
                return;
            }
            if (inv == null || inv.Method == null) return;
            inv.dt = DateTime.Now;
            Logger.hubInvoke(inv);
        }
    }

    /// <summary>
    /// The raw HTTP requests and responses of one connection, queued for RawHttpPump to publish.
    /// </summary>
    public class RawHttp
    {
        internal CircularBuffer<IRequest> ringReq = new CircularBuffer<IRequest>(1000);
        internal CircularBuffer<IResponse> ringResp = new CircularBuffer<IResponse>(1000);
        internal FSharpFunc<HttpRequestMessageWrapper, HttpRequestMessage> getHttpRequestMessage =
            new RawHttpPump.RequestMessageSelector(fieldOf(typeof(HttpRequestMessageWrapper), typeof(HttpRequestMessage)));
        internal FSharpFunc<HttpResponseMessageWrapper, HttpResponseMessage> getHttpResponseMessage =
            new RawHttpPump.ResponseMessageSelector(fieldOf(typeof(HttpResponseMessageWrapper), typeof(HttpResponseMessage)));
        internal bool canContinue = true;
        int started;

        static FieldInfo fieldOf(Type wrapper, Type wrapped) =>
            wrapper.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).First(f => f.FieldType == wrapped);

        internal void enqueue(IRequest req)
        {
            lock (ringReq) ringReq.Enqueue(req);
        }

        internal void enqueue(IResponse resp)
        {
            lock (ringResp) ringResp.Enqueue(resp);
        }

        internal bool read1Request() => RawHttpPump.PumpRequest(this, null);

        internal bool read1Response() => RawHttpPump.PumpResponse(this, null);

        /// <summary>
        /// Starts the pump on a background thread, once.
        /// </summary>
        public void StartMonitor()
        {
            if (Interlocked.Exchange(ref started, 1) == 1) return;
            new Thread(new RawHttpPump.PumpLoopClosure { rawHttp = this }.Invoke) { IsBackground = true, Name = "RawHttpPump" }.Start();
        }
    }

    public partial class TresiHttpClient2
    {
        public TresiHttpClient2()
        {
            wrappedClient = new DefaultHttpClient();
            httpBuffer = new RawHttp();
        }

        void IHttpClient.Initialize(IConnection connection)
        {
            wrappedClient.Initialize(connection);
        }

        internal void inspectHttpRequest(IRequest req)
        {
            httpBuffer.enqueue(req);
        }

        /// <summary>
        /// Queues the response when it arrives; the task's own outcome is kept.
        /// </summary>
        internal Task<IResponse> inspectHttpResponse(Task<IResponse> response)
        {
            return response.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion && t.Result != null) httpBuffer.enqueue(t.Result);
                return t;
            }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }
    }

    public partial class Proxy
    {
        System.Threading.Tasks.Task IHubProxy.Invoke(string method, params object[] args) => hub.Invoke(method, args);

        Task<T> IHubProxy.Invoke<T>(string method, params object[] args) => hub.Invoke<T>(method, args);

        Task IHubProxy.Invoke<T>(string method, Action<T> onProgress, params object[] args) => hub.Invoke(method, onProgress, args);

        Task<TResult> IHubProxy.Invoke<TResult, TProgress>(string method, Action<TProgress> onProgress, params object[] args) => hub.Invoke<TResult, TProgress>(method, onProgress, args);

        Subscription IHubProxy.Subscribe(string eventName) => hub.Subscribe(eventName);

        JsonSerializer IHubProxy.JsonSerializer => hub.JsonSerializer;
    }
}
