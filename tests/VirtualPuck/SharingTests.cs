/*
 * Runs the client's sharing flow end to end against loopback peers. The constructor connects a
 * client through a locating registry to a ServerPeer and records sharing-status and reminder
 * callbacks as strings in a queue. Each test plays the server by sending client_status,
 * start_streaming or stop_streaming messages. It then checks what the client sends back, what
 * reaches the stream receiver and the UDP mouse socket, and which sharing events appear. xUnit
 * builds a fresh instance per test, and Dispose stops streaming before tearing down the client and
 * the peers.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Tests.Streamer;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    /// <summary>
    /// Sharing through the program's own chain, against a display server peer, a stream receiver
    /// and a mouse receiver on this machine.
    /// </summary>
    public class SharingTests : IDisposable
    {
        private readonly ServerPeer server = new ServerPeer();
        private readonly RegistryPeer registry;
        private readonly StreamReceiver stream = new StreamReceiver();
        private readonly UdpClient mouse = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly Client client;
        private readonly BlockingCollection<string> sharing = new BlockingCollection<string>();

        public SharingTests()
        {
            registry = RegistryPeer.Locating(server);
            client = new Client(registry);
            client.App.OnSharingStatusChanged(screens => sharing.Add("sharing [" + string.Join(",", screens) + "]"));
            client.App.OnRemindFinishedSharing(remind => sharing.Add("remind " + remind));
            // A missing mouse datagram makes Receive throw after 5 s instead of blocking the test
            // forever.
            mouse.Client.ReceiveTimeout = 5000;

            client.ConnectTo(server);
        }

        public void Dispose()
        {
            client.Program.Get<ISharingModule>().StopStreaming();
            client.Dispose();
            server.Dispose();
            stream.Dispose();
            mouse.Close();
            registry.Dispose();
        }

        private void Status(params int[] sharingTo)
        {
            // Reports the room's screens with the given ones being shared to; Status() with no
            // arguments reports nothing shared.
            server.Send(new { message_type = "client_status", code = "1234", server_name = "Huddle 3", number_of_screens = 2, sharing_to_screens = sharingTo });
        }

        private void StartStreaming(string feature)
        {
            int mousePort = ((IPEndPoint)mouse.Client.LocalEndPoint).Port;
            // Tells the client where to stream: the receiver's TCP port, the UDP port of the mouse
            // socket, and a single requested feature.
            server.Send(new { message_type = "start_streaming", port = stream.Port, mouse_port = mousePort, requested_features = new[] { feature } });
        }

        /// <summary>
        /// Returns null on timeout so a test can assert that no event arrived.
        /// </summary>
        private string NextSharing(int timeoutMillis = 10000) => sharing.TryTake(out string e, timeoutMillis) ? e : null;

        [Fact]
        public void SharingStreamsVideoAudioAndTheMouseUntilTheServerStopsIt()
        {
            client.App.StartSharingToScreen(1);
            Assert.Equal(1, (int)server.Next("share_request")["screen"]);
            StartStreaming("combined_av_v1");

            bool video = false, audio = false;
            // Reads records until at least one of kind 1 and one of kind 2 have been seen, in any
            // order.
            while (!(video && audio))
            {
                var record = stream.Read();
                video |= record.Kind == 1;
                audio |= record.Kind == 2;
            }
            IPEndPoint from = null;
            byte[] sample = mouse.Receive(ref from);
            // The 20-byte sample carries, as asserted, the primary screen width as an int at
            // offset 0 and the cursor icon type at offset 16.
            Assert.Equal(20, sample.Length);
            Assert.Equal(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, BitConverter.ToInt32(sample, 0));
            Assert.Equal((int)MouseInfo.CursorIconType.Arrow, BitConverter.ToInt32(sample, 16));

            client.App.StopSharingToScreen(1);
            Assert.Equal(1, (int)server.Next("unshare_request")["screen"]);
            server.Send(new { message_type = "stop_streaming" });
            Assert.True(stream.Closed());
        }

        [Fact]
        public void AfterTwoStartStreamingsOneStopStreamingLeavesNoMouseSenderRunning()
        {
            for (int screen = 1; screen <= 2; screen++)
            {
                client.App.StartSharingToScreen(screen);
                Assert.NotNull(server.Next("share_request"));
                StartStreaming("combined_av_v1");
                IPEndPoint from = null;
                // One datagram per round shows that a mouse sender is running after each
                // start_streaming.
                mouse.Receive(ref from);
            }
            server.Send(new { message_type = "stop_streaming" });
            Assert.True(stream.Closed());
            // Drains datagrams sent before the stop, so the check below only sees ones sent
            // afterwards.
            while (mouse.Available > 0)
            {
                IPEndPoint from = null;
                mouse.Receive(ref from);
            }

            var position = System.Windows.Forms.Cursor.Position;
            // A cursor moved 10 pixels each way would be reported by any running sender; 500 ms
            // later the socket must still be empty.
            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(position.X + 10, position.Y + 10);
            Assert.NotEqual(position, System.Windows.Forms.Cursor.Position);
            Thread.Sleep(500);
            Assert.Equal(0, mouse.Available);
            client.Program.Get<MousePositionServiceFactory>().Build().Dispose();
        }

        [Fact]
        public void VideoOnlyStreamingSendsNoAudioAndSharingAgainWorks()
        {
            for (int round = 0; round < 2; round++)
            {
                client.App.StartSharingToScreen(2);
                Assert.NotNull(server.Next("share_request"));
                StartStreaming("tcp_video");
                for (int i = 0; i < 5; i++)
                {
                    // With tcp_video every record read is kind 1, and the second round shows that
                    // sharing can start again after a stop.
                    Assert.Equal(1, stream.Read().Kind);
                }
                client.App.StopSharingToScreen(2);
                Assert.NotNull(server.Next("unshare_request"));
                server.Send(new { message_type = "stop_streaming" });
                Assert.True(stream.Closed());
            }
        }

        [Fact]
        public void AStreamNobodyAskedForIsIgnoredAndAnUnconfirmedShareIsWithdrawn()
        {
            // No share request precedes this start_streaming, so after a second the receiver must
            // have nothing pending.
            StartStreaming("combined_av_v1");
            Thread.Sleep(1000);
            Assert.False(stream.Pending);

            client.App.StartSharingToScreen(2);
            Assert.Equal("sharing [2]", NextSharing());
            Assert.Equal("remind False", NextSharing());
            // The server never confirms the share, so once the anticipation timeout passes the
            // screen is withdrawn; the wait allows 2 s beyond it.
            Assert.Equal("sharing []", NextSharing(AnticipationManager.AnticipationTimeoutMillis + 2000));
        }

        /// <summary>The sharing events up to and including the first that ends with last.</summary>
        private string Until(string last)
        {
            var seen = "";
            // The first event waits up to 10 s; after that each wait is 10 s when last is named,
            // or 1 s when last is null, which collects events until a 1 s silence.
            for (string e = NextSharing(); e != null; e = NextSharing(last == null ? 1000 : 10000))
            {
                seen += e + "; ";
                if (e == last) break;
            }
            return seen;
        }

        [Fact]
        public void AfterSharingTheUserIsRemindedUntilTheySayNotAgain()
        {
            client.App.StartSharingToScreen(1);
            Status(1);
            Status();
            // Sharing to screen 1 and then to none ends with the reminder shown.
            Assert.EndsWith("sharing []; remind True; ", Until("remind True"));

            client.App.DismissFinishedSharingReminder(true);
            // Dismissing with true yields one reminder-hidden event and sets
            // DontShowFinishedSharingPopup in the config.
            Assert.Equal("remind False; ", Until("remind False"));
            Assert.True(client.Program.Get<global::VirtualPuck.Config.IConfigRef>().Config.DontShowFinishedSharingPopup);

            Status(1);
            Status();
            // With the reminder turned off, the same status pair brings no remind True before the
            // 1 s silence.
            Assert.Equal("sharing [1]; remind False; sharing []; ", Until(null));
        }
    }
}
