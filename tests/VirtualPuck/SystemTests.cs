/*
 * Checks SystemMonitor against a fake operating system. TestSystem stands behind both proxy
 * interfaces, exposes settable screen values and raises the proxy events when a test calls its
 * methods. Monitor builds a monitor with an immediate worker and a real scheduler, turns each
 * monitor event into a string in a queue and initializes it. The last two tests use the Program
 * container instead, to check the stream size derived from the screen and the unshare requests
 * sent by StopAllSharing.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using Microsoft.Win32;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Streaming;
using VirtualPuck.Utils;
using Xunit;

namespace VirtualPuck.Tests.VirtualPuck
{
    /// <summary>The operating system's side of SystemMonitor, driven by the test.</summary>
    public class TestSystem : ISystemEventProxy, ISystemParameterProxy
    {
        public event Action<PowerModes> PowerModeChanged;
        public event Action<bool> NetworkAvailabilityChanged;
        public event Action DisplaySettingsChanged;
        public event Action<SessionSwitchReason> SessionSwitched;
        public double PrimaryScreenHeight { get; set; } = 1080;
        public double PrimaryScreenWidth { get; set; } = 1920;
        public Rect WorkArea { get; set; } = new Rect(0, 0, 1920, 1040);
        public bool IsScreenSaverRunning { get; set; }

        public void Initialize() { }
        public void Shutdown() { }
        /// <summary>
        /// Each method raises its event on the calling thread, so subscribed handlers run before it
        /// returns.
        /// </summary>
        public void Power(PowerModes mode) => PowerModeChanged(mode);
        public void Network(bool available) => NetworkAvailabilityChanged(available);
        public void Display() => DisplaySettingsChanged();
        public void Session() => SessionSwitched(SessionSwitchReason.SessionLock);
    }

    public class SystemTests
    {
        private static SystemMonitor Monitor(TestSystem system, BlockingCollection<string> events)
        {
            // With ImmediateThreadWorker, power, display and session events are already queued
            // when the raising call returns, as the zero-timeout takes below show.
            var monitor = new SystemMonitor(system, system, new ScreenSaverDetector(system),
                new Scheduler(new ScheduledActionFactory()), new ImmediateThreadWorker());
            monitor.Sleep += () => events.Add("sleep");
            monitor.NetworkUnavailable += () => events.Add("network unavailable");
            monitor.ScreenInfoChanged += info => events.Add("screen " + info.Width + "x" + info.Height);
            monitor.ScreenSaverActivated += () => events.Add("screen saver on");
            monitor.ScreenSaverDeactivated += () => events.Add("screen saver off");
            monitor.SessionSwitched += () => events.Add("session switched");
            monitor.Initialize();
            return monitor;
        }

        private static string Next(BlockingCollection<string> events, int timeoutMillis = 3000)
        {
            return events.TryTake(out string e, timeoutMillis) ? e : null;
        }

        [Fact]
        public void TheSystemsEventsBecomeTheAppsEvents()
        {
            var system = new TestSystem();
            var events = new BlockingCollection<string>();
            var monitor = Monitor(system, events);

            system.Power(PowerModes.Resume);
            // Resume adds nothing; only Suspend becomes sleep.
            system.Power(PowerModes.Suspend);
            Assert.Equal("sleep", Next(events, 0));

            system.Display();
            // A display change that leaves the size unchanged raises no event; changing it to
            // 2560x1600 does.
            Assert.Null(Next(events, 0));
            system.PrimaryScreenWidth = 2560;
            system.PrimaryScreenHeight = 1600;
            system.Display();
            Assert.Equal("screen 2560x1600", Next(events, 0));
            Assert.Equal(new ScreenSizeScaler.Rect { Width = 2560, Height = 1600 },
                new ScreenSizeScaler.Rect { Width = (int)monitor.GetScreenInfo().Width, Height = (int)monitor.GetScreenInfo().Height });

            system.Session();
            Assert.Equal("session switched", Next(events, 0));

            system.IsScreenSaverRunning = true;
            // Screen-saver events arrive later rather than during a call, so these takes wait up
            // to 3 s.
            Assert.Equal("screen saver on", Next(events));
            system.IsScreenSaverRunning = false;
            Assert.Equal("screen saver off", Next(events));
            monitor.Shutdown();
        }

        [Fact]
        public void ANetworkLostForTenSecondsCountsAndOneThatComesBackDoesNot()
        {
            var lost = new TestSystem();
            var lostEvents = new BlockingCollection<string>();
            // Both monitors are shut down before the network events are raised, and the lost one
            // still reports afterwards.
            Monitor(lost, lostEvents).Shutdown();
            var back = new TestSystem();
            var backEvents = new BlockingCollection<string>();
            Monitor(back, backEvents).Shutdown();

            lost.Network(false);
            back.Network(false);
            back.Network(true);

            // The loss is reported between 9 s and 12 s after it happens: nothing within 9 s, then
            // an event within the next 3 s. By then the other monitor has had over 9 s, so a
            // zero-timeout take shows it never reported.
            Assert.Null(Next(lostEvents, 9000));
            Assert.Equal("network unavailable", Next(lostEvents));
            Assert.Null(Next(backEvents, 0));
        }

        [Fact]
        public void TheStreamTakesTheScreenSizeAtMost1080pWithEvenSides()
        {
            var program = new Program(sim: true);
            var sharing = program.Get<ISharingModuleInterface>();
            var builder = program.Get<StreamingConfigBuilder>();
            Func<double, double, string> streamSize = (width, height) =>
            {
                sharing.SetStreamSizeFromScreenInfo(new LocalScreenInfo { Width = width, Height = height });
                var config = builder.GetStreamingConfig();
                return config.streamWidth + "x" + config.streamHeight;
            };

            // The stream keeps the screen's aspect within 1920x1080 and rounds each side down to
            // even. 2560x1600 scales by 1080/1600 to 1728x1080, 3440x1440 scales by 1920/3440 to
            // 1920x803.7 and then 802, and 1367x769 only loses its odd pixels.
            Assert.Equal("1366x768", streamSize(1367, 769));
            Assert.Equal("1728x1080", streamSize(2560, 1600));
            Assert.Equal("1920x802", streamSize(3440, 1440));
            Assert.Equal("1920x1080", streamSize(3840, 2160));
        }

        [Fact]
        public void StopAllSharingWithdrawsSharedAndAnticipatedScreens()
        {
            using (var server = new ServerPeer())
            using (var registry = RegistryPeer.Locating(server))
            {
                using (var client = new Client(registry))
                {
                    client.ConnectTo(server, 1);
                    client.App.StartSharingToScreen(2);
                    Assert.NotNull(server.Next("share_request"));

                    client.Program.Get<ISharingModule>().StopAllSharing();
                    // The two requests may come in either order, so they are sorted before
                    // comparing.
                    var screens = new[] { (int)server.Next("unshare_request")["screen"], (int)server.Next("unshare_request")["screen"] };
                    Array.Sort(screens);
                    Assert.Equal(new[] { 1, 2 }, screens);
                }
            }
        }
    }
}
