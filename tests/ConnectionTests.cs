using System;
using System.Linq;
using BraviNo.Tresi;
using Xunit;

namespace BraviNo.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void DiscoversTheHostsHubAndCallsAMethod()
        {
            TestEnvironment.Ready();
            var url = TestEnvironment.HubUrl;
            var conInfo = HubPool.connect(url, null, null).Item1;
            var hub = Assert.Single(conInfo.serverInfo);
            Assert.Equal("testHub", hub.hubName);
            Assert.Equal(new[] { "a", "b" }, hub.data.Single(m => m.name == "Add").args);
            conInfo.CreateProxies();
            HubPool.start(url);
            var sum = Client.invoke("Add", hub.proxy, new[] { Tuple.Create("2", "a"), Tuple.Create("3.5", "b") });
            Assert.Equal(5.5, Convert.ToDouble(sum));
        }
    }
}
