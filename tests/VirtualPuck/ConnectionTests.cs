/*
 * Runs the client against two peers on this machine. A RegistryPeer turns each request into a
 * reply through Answer and records every request. A ServerPeer acts as the room: it records the
 * messages it receives and sends JSON replies. xUnit gives each test fresh peers and a fresh
 * client, and by default the registry places code 1234 at the server's port and calls every other
 * code invalid. Each test drives the facade, answers as the room, and checks Client.Events and
 * AppState.
 */
using System;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Messages;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    public class ConnectionTests : IDisposable
    {
        private readonly RegistryPeer registry = new RegistryPeer();
        private readonly ServerPeer server = new ServerPeer();
        private readonly Client client;

        public ConnectionTests()
        {
            // locate_server with 1234 gets the server's location; any other request, including
            // other message types, gets invalid_code with the code it sent.
            registry.Answer = request => (string)request["message_type"] == "locate_server" && (string)request["code"] == "1234"
                ? (object)new { message_type = "server_location", code = "1234", host = "127.0.0.1", port = server.Port }
                : new { message_type = "invalid_code", code = (string)request["code"] };
            client = new Client(registry);
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
            registry.Dispose();
        }

        private void Connect()
        {
            client.App.ConnectToMediaScape(new Code { Value = "1234" });
            var hello = server.Next("connect_request");
            Assert.Equal("1234", (string)hello["code"]);
            // The connect request carries the code and the client id from the config.
            Assert.Equal(client.Program.Get<IConfigRef>().Config.ClientId, (string)hello["client_id"]);
            server.Send(new { message_type = "client_status", code = "1234", server_name = "Huddle 3", number_of_screens = 2, screen_offset = 0, sharing_to_screens = new int[0] });
            Assert.Equal("connected", client.Next());
        }

        [Fact]
        public void AGoodCodeConnectsToTheRoomThatTheRegistryNames()
        {
            int screens = 0;
            bool audio = false;
            client.App.OnScreensAvailableChanged(n => screens = n);
            client.App.OnAudioEnabledChanged(on => audio = on);

            Connect();
            // Audio becomes enabled only after a confirm_connection that lists the combined_av_v1
            // feature.
            server.Send(new { message_type = "confirm_connection", available_features = new[] { "combined_av_v1" } });

            // The registry's first request is the locate_server lookup.
            Assert.Equal("locate_server", (string)registry.Requests.Take()["message_type"]);
            Assert.True(Client.Eventually(() => audio));
            Assert.True(client.State.Connected);
            Assert.Equal(("1234", "Huddle 3", 2), (client.State.Code.Value, client.State.ConnectedServerName, screens));
            // Sending the same status again after the client is connected raises no new event
            // within 500 ms.
            server.Send(new { message_type = "client_status", code = "1234", server_name = "Huddle 3", number_of_screens = 2, sharing_to_screens = new int[0] });
            Assert.Null(client.Next(500));
        }

        [Fact]
        public void ACodeTheRegistryDoesNotPlaceIsInvalid()
        {
            // The registry answers 9999 with invalid_code, so the client reports "invalid code"
            // and stays disconnected.
            client.App.ConnectToMediaScape(new Code { Value = "9999" });
            Assert.Equal("invalid code", client.Next());
            Assert.False(client.State.Connected);
        }

        [Fact]
        public void NoAnswerFromTheRoomOrTheRegistryFailsToConnect()
        {
            // Both attempts reach the room, which never answers. Only one "failed to connect"
            // follows, within ConnectTimeoutMillis plus a margin, no second one comes, and
            // MediaScapeAddress is cleared to "".
            for (int attempt = 0; attempt < 2; attempt++)
            {
                client.App.ConnectToMediaScape(new Code { Value = "1234" });
                Assert.NotNull(server.Next("connect_request"));
            }
            Assert.Equal("failed to connect", client.Next(ConnectionModule.ConnectTimeoutMillis + 3000));
            Assert.Null(client.Next(1000));
            Assert.Equal("", client.State.MediaScapeAddress);

            // With the registry gone, the lookup itself fails and reports "failed to connect".
            registry.Dispose();
            client.App.ConnectToMediaScape(new Code { Value = "1234" });
            Assert.Equal("failed to connect", client.Next());
        }

        [Fact]
        public void AFullRoomReportsItsUserLimitAndNoTimeoutAndTheSameCodeConnectsLater()
        {
            client.App.ConnectToMediaScape(new Code { Value = "1234" });
            Assert.NotNull(server.Next("connect_request"));
            // A full room reports its limit as "user limit 6". No timeout event follows later, and
            // the same code can then connect.
            server.Send(new { message_type = "max_client_count_exceeded", count = 6 });

            Assert.Equal("user limit 6", client.Next());
            Assert.Null(client.Next(ConnectionModule.ConnectTimeoutMillis + 1000));
            Connect();
        }

        [Fact]
        public void AServerNoticeReachesTheUser()
        {
            Connect();
            server.Send(new { message_type = "server_notice", server_notice = "Room closes at 6" });
            Assert.Equal("notice Room closes at 6", client.Next());
        }

        [Fact]
        public void HeartbeatsAreAnsweredAndTheirAbsenceDisconnects()
        {
            // HeartbeatTimeoutMillis is static, so the test shortens it to 1500 ms and restores it
            // in finally for the other tests.
            int timeout = ConnectionModule.HeartbeatTimeoutMillis;
            ConnectionModule.HeartbeatTimeoutMillis = 1500;
            try
            {
                Connect();
                // A heartbeat every 800 ms stays under the 1500 ms timeout. Each one is answered,
                // and about 2400 ms pass while the connection holds.
                for (int i = 0; i < 3; i++)
                {
                    System.Threading.Thread.Sleep(800);
                    server.Send(new { message_type = "heartbeat" });
                    Assert.NotNull(server.Next("heartbeat"));
                }
                Assert.True(client.State.Connected);

                // Once the heartbeats stop, the client sends disconnect after the timeout and
                // reports "disconnected" within five seconds.
                Assert.NotNull(server.Next("disconnect"));
                Assert.Equal("disconnected", client.Next(5000));
                Assert.False(client.State.Connected);
            }
            finally
            {
                ConnectionModule.HeartbeatTimeoutMillis = timeout;
            }
        }

        [Fact]
        public void TheUserDisconnectsAndTheConnectionClosesWithinTwoSeconds()
        {
            int offset = -1;
            client.App.OnScreenOffsetChanged(n => offset = n);
            Connect();
            // A later status sets the screen offset to 2. After the disconnect it falls back to 0
            // and the code is cleared.
            server.Send(new { message_type = "client_status", code = "1234", server_name = "Huddle 3", number_of_screens = 2, screen_offset = 2, sharing_to_screens = new int[0] });
            Assert.True(Client.Eventually(() => offset == 2));
            client.App.DisconnectFromMediaScape();

            Assert.NotNull(server.Next("disconnect"));
            Assert.Equal("disconnected", client.Next(3000));
            Assert.False(client.State.Connected);
            Assert.Null(client.State.Code);
            Assert.Equal(0, offset);
        }

        /// <summary>
        /// Each of these server messages ends the connection and raises "disconnected" within a
        /// second.
        /// </summary>
        [Theory]
        [InlineData("disconnect")]
        [InlineData("invalid_code")]
        [InlineData("not_connected")]
        public void TheServerEndsTheConnection(string messageType)
        {
            Connect();
            server.Send(new { message_type = messageType });

            Assert.Equal("disconnected", client.Next(1000));
            Assert.False(client.State.Connected);
        }

        [Fact]
        public void WheresTheCodeListsTheRoomsAndDisplaysTheCodeOnOne()
        {
            // The registry is replaced for this test: list_servers gets two rooms, and any other
            // request gets "ok".
            registry.Answer = request => (string)request["message_type"] == "list_servers"
                ? (object)new { message_type = "server_list", servers = new[] { new { name = "Huddle 3", id = "h3" }, new { name = "Lab", id = "lab" } } }
                : new { message_type = "ok" };

            client.App.LoadServerList();
            Assert.Equal("servers Huddle 3=h3,Lab=lab", client.Next());
            string json = "{\"message_type\":\"server_list\",\"servers\":[{\"name\":\"Lab\",\"id\":\"lab\"}]}";
            // Two parses of the same JSON are equal and have the same hash, while an empty
            // ServerList is not equal to them.
            IVirtualPuckMessage list = new MessageParser().ParseJson(json), again = new MessageParser().ParseJson(json);
            Assert.Equal((list, list.GetHashCode()), (again, again.GetHashCode()));
            Assert.False(new ServerList().Equals(list));

            // The registry's request queue holds list_servers first and then display_code with
            // server_id "lab".
            client.App.DisplayCodeForServer("lab");
            Assert.Equal("list_servers", (string)registry.Requests.Take()["message_type"]);
            var display = registry.Requests.Take();
            Assert.Equal(("display_code", "lab"), ((string)display["message_type"], (string)display["server_id"]));

            // With the registry gone, loading the list reports "failed to connect".
            registry.Dispose();
            client.App.LoadServerList();
            Assert.Equal("failed to connect", client.Next());
        }
    }
}
