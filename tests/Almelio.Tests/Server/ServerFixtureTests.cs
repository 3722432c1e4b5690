using System.Net;
using Xunit;

namespace Almelio.Tests.Server
{
    [Collection(ServerCollection.Name)]
    public class ServerFixtureTests
    {
        private readonly ServerFixture _server;

        public ServerFixtureTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void FixtureStartsTheServerStandIn()
        {
            using (var client = new WebClient())
                Assert.Contains("\"status\":\"OK\"", client.DownloadString(_server.BaseUrl + "/api/windows/ver"));
        }
    }
}
