using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Microsoft.FSharp.Core;
using CommonUtils = BraviNo.FS.BraviNoHost.Common.Utils;

namespace BraviNo.Tresi
{
    public static class Utils
    {
        public static string exePath => CommonUtils.exePath;

        public static string currentAssemblyVersion => CommonUtils.currentAssemblyVersion;

        /// <summary>
        /// f with its results kept per argument, so each argument is computed once.
        /// </summary>
        public static FSharpFunc<K, V> memoize<K, V>(FSharpFunc<K, V> f)
        {
            var cache = new ConcurrentDictionary<K, V>();
            return FSharpFunc<K, V>.FromConverter(k => cache.GetOrAdd(k, key => f.Invoke(key)));
        }

        /// <summary>
        /// The exception's type and message, then its inner exceptions, each level indented by
        /// indent more spaces.
        /// </summary>
        public static string prettyPrintException(Exception e, StringBuilder sb, int indent)
        {
            printException(e, sb, 0, indent);
            return sb.ToString();
        }

        static void printException(Exception e, StringBuilder sb, int level, int indent)
        {
            sb.Append(' ', level * indent).Append(e.GetType().Name).Append(": ").AppendLine(e.Message);
            var inner = e is AggregateException agg ? agg.InnerExceptions.ToArray() : new[] { e.InnerException };
            foreach (var i in inner.Where(i => i != null)) printException(i, sb, level + 1, indent);
        }

        /// <summary>
        /// The MAC and IPv4 address of this machine's first working network interface.
        /// </summary>
        public sealed class MacIP
        {
            public static MacIP Instance { get; } = new MacIP();

            public string Get()
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                if (nic == null) return "";
                var ip = nic.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                return nic.GetPhysicalAddress() + " " + (ip == null ? "" : ip.Address.ToString());
            }
        }
    }
}
