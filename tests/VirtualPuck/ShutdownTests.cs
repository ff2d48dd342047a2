/*
 * Checks the order of the shutting-down and shutdown callbacks, which Watch records in a queue,
 * both with and without a connection to a ServerPeer.
 */
using System.Collections.Concurrent;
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
            using (var server = new ServerPeer())
            using (var registry = RegistryPeer.Locating(server))
            {
                using (var client = new Client(registry))
                {
                    client.ConnectTo(server);
                    var steps = Watch(client);

                    client.App.BeginShutdown();
                    // When connected, BeginShutdown sends disconnect to the server and stops after
                    // shutting down; shutdown does not follow within 500 ms until the server
                    // answers with its own disconnect.
                    Assert.NotNull(server.Next("disconnect"));
                    Assert.Equal("shutting down", steps.Take());
                    Assert.False(steps.TryTake(out _, 500));
                    server.Send(new { message_type = "disconnect" });
                    Assert.True(steps.TryTake(out string done, 5000));
                    Assert.Equal("shutdown", done);
                    Assert.False(steps.TryTake(out _, 500));

                    client.App.BeginShutdown();
                    // Both earlier entries were taken, so a count of 2 means the repeat call added
                    // two more before returning.
                    Assert.Equal(2, steps.Count);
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
                // Without a connection both callbacks run, in order, before BeginShutdown returns.
                Assert.Equal(new[] { "shutting down", "shutdown" }, steps.ToArray());
            }
        }
    }
}
