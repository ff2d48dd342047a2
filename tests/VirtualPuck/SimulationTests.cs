/*
 * Drives the simulated registry and server through the client's connect and server-list calls.
 */
using VirtualPuck.Application.Data;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    /// <summary>--sim: SimRegistry and SimServer in the process.</summary>
    public class SimulationTests
    {
        [Fact]
        public void CodesOneToFourConnectWithThatManyScreensAndOthersAreInvalid()
        {
            using (var client = new Client(sim: true))
            {
                int screens = 0;
                // screens keeps the last count passed to the OnScreensAvailableChanged callback.
                client.App.OnScreensAvailableChanged(n => screens = n);

                client.App.ConnectToMediaScape(new Code { Value = "5555" });
                Assert.Equal("invalid code", client.Next());

                client.App.ConnectToMediaScape(new Code { Value = "3333" });
                Assert.Equal("connected", client.Next());
                Assert.Equal((3, "Sim Server au 3"), (screens, client.State.ConnectedServerName));

                client.App.LoadServerList();
                // Only the start of the list is checked, so more servers may follow.
                Assert.StartsWith("servers GH-4C-SE=sim_server_0,GH-4C-SF=sim_server_1", client.Next());
            }
        }
    }
}
