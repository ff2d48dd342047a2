/*
 * Builds the program through Program and writes the registry host and port into the per-user
 * config store. It then registers one callback for each facade event, each adding a short text to
 * Events, and calls Initialize. Tests take events in order through Next, and they poll with
 * Eventually for state that raises no event. Dispose disconnects quietly and then stops the app
 * worker.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Model;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    /// <summary>
    /// The program started through AppFacade, with the registry host and port in the per-user
    /// config pointing at a registry peer on this machine; records what the facade reports.
    /// </summary>
    public class Client : IDisposable
    {
        public readonly Program Program;
        /// <summary>
        /// A BlockingCollection lets the test thread wait in Next until a callback adds an event.
        /// </summary>
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        public Client(RegistryPeer registry = null, bool sim = false)
        {
            Program = new Program(sim);
            var store = Program.Get<WindowsRegistryConfigStore>();
            store.SetVPRegistryHost("localhost");
            store.SetVPRegistryPort(registry != null ? registry.Port : FreePort.Next());

            App.OnConnected(() => Events.Add("connected"));
            App.OnDisconnected(() => Events.Add("disconnected"));
            App.OnInvalidCode(() => Events.Add("invalid code"));
            App.OnFailedToConnect(() => Events.Add("failed to connect"));
            App.OnUserLimitExceeded(limit => Events.Add("user limit " + limit));
            App.OnServerNotificationReceived(notice => Events.Add("notice " + notice));
            // A list is recorded as "servers Name=Id,...", for example "servers Huddle
            // 3=h3,Lab=lab".
            App.OnServerListChanged(servers => Events.Add("servers " + string.Join(",", servers.ConvertAll(s => s.Name + "=" + s.Identifier))));
            // The handlers are registered before Initialize, so any event it raises is already
            // recorded.
            App.Initialize();
        }

        public IAppFacade App => Program.App;

        public AppState State => Program.Get<AppState>();

        /// <summary>Connects with code 1234 to the server peer, which answers with a client status.</summary>
        public void ConnectTo(ServerPeer server, params int[] sharingTo)
        {
            App.ConnectToMediaScape(new Code { Value = "1234" });
            // The test waits for the connect request before answering it. A client status with the
            // same code then produces the "connected" event.
            Assert.NotNull(server.Next("connect_request"));
            server.Send(new { message_type = "client_status", code = "1234", server_name = "Huddle 3", number_of_screens = 2, sharing_to_screens = sharingTo });
            Assert.Equal("connected", Next());
        }

        /// <summary>The next event the facade reported, or null after the timeout.</summary>
        public string Next(int timeoutMillis = 10000)
        {
            // Next returns null on timeout, which lets tests assert that no event arrived.
            return Events.TryTake(out string e, timeoutMillis) ? e : null;
        }

        public static bool Eventually(Func<bool> condition, int timeoutMillis = 10000)
        {
            var watch = Stopwatch.StartNew();
            // Eventually checks the condition every 20 ms and returns false once the timeout has
            // passed without it holding.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMillis) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            // The client disconnects before the worker stops.
            Program.Get<IServer>().DisconnectQuietly();
            Program.Get<IAppWorker>().Stop();
        }
    }
}
