using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BraviNo.Stubs;
using BraviNo.Tresi;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraviNo.Tests
{
    /// <summary>
    /// What the Tresi tests share: a fresh local store in a temporary folder, made as the program
    /// makes it at start, and one hub host stand-in on a free loopback port.
    /// </summary>
    internal static class TestEnvironment
    {
        static readonly Lazy<HubHost> host = new Lazy<HubHost>(() =>
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new HubHost(port);
        });

        static TestEnvironment()
        {
            // The clients, the host stand-in and the load-test agents all wait on one process's
            // thread pool here; Mono grows it slowly from the core count.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            Tresi.DataAccess.Store.folder = Path.Combine(Path.GetTempPath(), "tresi-tests-" + Guid.NewGuid());
            Init.setupAppData();
        }

        internal static string HubUrl => host.Value.Url;

        internal static void Ready() { }
    }
}
