using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraviNo.BraviNoHost.ContractInspection.Data
{
    /// <summary>
    /// What discovery learnt of a server: its URL, its hubs with their methods and client events,
    /// the request headers it was read with and its hub proxy script. Stored as JSON in the URI
    /// history.
    /// </summary>
    [Serializable]
    public class ConnectionInfo
    {
        public string url;
        public BraviNo.Tresi.HubInfo[] serverInfo = new BraviNo.Tresi.HubInfo[0];
        public Dictionary<string, string> reqHeaders = new Dictionary<string, string>();
        public string proxyScript = "";

        /// <summary>
        /// Gives each hub a proxy on the pooled connection of url; SignalR needs them before the
        /// connection starts.
        /// </summary>
        public void CreateProxies()
        {
            BraviNo.Tresi.HubPool.createProxies(this);
        }
    }
}

namespace BraviNo.Tresi
{
    [Serializable]
    public class HubInfo
    {
        public string hubName;
        /// <summary>
        /// The server methods.
        /// </summary>
        public FunctionInfo[] data = new FunctionInfo[0];
        /// <summary>
        /// The client methods the server calls, as the user added them.
        /// </summary>
        public FunctionInfo[] events = new FunctionInfo[0];
        [JsonIgnore, NonSerialized]
        internal Proxy proxy;
    }

    [Serializable]
    public class FunctionInfo
    {
        public string name;
        public string[] args = new string[0];
    }
}
