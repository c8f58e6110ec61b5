using System;

namespace BraviNo.Tresi
{
    /// <summary>
    /// A Hub Proxy implementation to relay calls to another IHubProxy object that's encapsulated.
    /// </summary> 
    [Serializable]
    public partial class Proxy : Microsoft.AspNet.SignalR.Client.IHubProxy
    {
        #region IHubProxy Members

        /// <summary>
        /// Wrapped proxy that receives every relayed write; it must be assigned before any write,
        /// or it throws NullReferenceException.
        /// </summary>
        internal Microsoft.AspNet.SignalR.Client.IHubProxy hub;

        /// <summary>
        /// Explicit implementation: reachable only through an IHubProxy reference, not through
        /// Proxy directly.
        /// </summary>
        Newtonsoft.Json.Linq.JToken Microsoft.AspNet.SignalR.Client.IHubProxy.this[string name]
        {
            get
            {
                return hub[name];
            }
            set
            {
                hub[name] = value;
            }
        }
        #endregion
    }
}
