/*
 * Holds the web proxy settings edited in a dialog: the proxy address, whether the proxy is used,
 * whether to restart the connection, and a DTO of basic-auth credentials.
 */
namespace BraviNo.Tresi
{
    using DataAccess;
    using Microsoft.FSharp.Core;
    using System;
    using System.Windows;
    using static DataAccess.Proxy;

    [Serializable]
    public partial class WebProxyEditorViewModel : ViewModelBase
    {
        internal string proxyUrl;

        public string ProxyUrl
        {
          get { return this.proxyUrl; }
          set
            {
                try {
                    var uri = new Uri(value);
                    this.RaiseAndSetIfChanged(ref this.proxyUrl, value);
                }
                catch(Exception ex) {
                }                               
            }
        }

        internal bool canUseProxy;

        public bool CanRestartConnection
        {
            // This property is read-only, so only code that writes the canRestartConnection field
            // can change what bindings see.
            get { return this.canRestartConnection; }
        }

        internal bool restartConnection;

        public bool RestartConnection
        {
            get { return this.restartConnection; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.restartConnection, value);
            }
        }

        public bool CanUseProxy
        {
            get { return this.canUseProxy; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.canUseProxy, value);
            }
        }

        internal bool canRestartConnection;

        internal BasicAuthDTO userDto;

        public BasicAuthDTO UserDTO
        {
            get { return this.userDto; }
        }
        
    }
}
