using System.Collections.Concurrent;
using VirtualPuck.Application.Data;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    public class ShutdownTests
    {
        private static BlockingCollection<string> Watch(Client client)
        {
            var steps = new BlockingCollection<string>();
            client.App.OnShuttingDown(() => steps.Add("shutting down"));
            client.App.OnShutdown(() => steps.Add("shutdown"));
            return steps;
        }

        [Fact]
        public void WhenConnectedTheServerIsAskedToDisconnectAndShutdownStandsARepeat()
        {
            using (var registry = new RegistryPeer())
            using (var server = new ServerPeer())
            {
                registry.Answer = request => new { message_type = "server_location", code = "1234", host = "127.0.0.1", port = server.Port };
                using (var client = new Client(registry))
                {
                    client.App.ConnectToMediaScape(new Code { Value = "1234" });
                    Assert.NotNull(server.Next("connect_request"));
                    server.Send(new { message_type = "client_status", code = "1234", server_name = "Huddle 3", number_of_screens = 1, sharing_to_screens = new int[0] });
                    Assert.Equal("connected", client.Next());
                    var steps = Watch(client);

                    client.App.BeginShutdown();
                    Assert.NotNull(server.Next("disconnect"));
                    Assert.Equal(new[] { "shutting down", "shutdown" }, steps.ToArray());

                    client.App.BeginShutdown();
                    Assert.Equal(4, steps.Count);
                }
            }
        }

        [Fact]
        public void WhenNotConnectedShutdownIsImmediate()
        {
            using (var client = new Client(sim: true))
            {
                var steps = Watch(client);
                client.App.BeginShutdown();
                Assert.Equal(new[] { "shutting down", "shutdown" }, steps.ToArray());
            }
        }
    }
}
