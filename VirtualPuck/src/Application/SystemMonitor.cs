using System;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows;

using NLog;

using VirtualPuck.Application.Data;
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public class SystemMonitor : ISystemMonitor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISystemEventProxy systemEventProxy;
        private readonly ISystemParameterProxy systemParameterProxy;
        private readonly ScreenSaverDetector screenSaverDetector;
        private readonly IScheduler scheduler;
        private readonly ImmediateThreadWorker immediateThreadWorker;
        /// <summary>
        /// The pending delayed NetworkUnavailable notification, or null when none is pending. It is
        /// cleared and cancelled under lock(this).
        /// </summary>
        private ICancellable networkUnavailableNotifier;
        /// <summary>
        /// Holds the last reported primary screen size and work area. A display change is reported
        /// only when it differs from these values.
        /// </summary>
        private Double screenWidth;
        private Double screenHeight;
        private Rect workArea;

        /// <summary>
        /// How long the network must stay unavailable before NetworkUnavailable is raised.
        /// </summary>
        private const int NotifyAfterSeconds = 10;
        public const int ScreenSaverPollingIntervalSeconds = 1;

        public event Action Sleep;
        public event Action NetworkUnavailable;
        public event Action<LocalScreenInfo> ScreenInfoChanged;
        public event Action ScreenSaverActivated;
        public event Action ScreenSaverDeactivated;
        public event Action SessionSwitched;

        public SystemMonitor(
            ISystemEventProxy systemEventProxy, 
            ISystemParameterProxy systemParameterProxy, 
            ScreenSaverDetector screenSaverDetector, 
            IScheduler scheduler,
            ImmediateThreadWorker immediateThreadWorker)
        {
            this.systemEventProxy = systemEventProxy;
            this.systemParameterProxy = systemParameterProxy;
            this.screenSaverDetector = screenSaverDetector;
            this.scheduler = scheduler;
            this.immediateThreadWorker = immediateThreadWorker;

            // Only Suspend is forwarded, as Sleep. Every other power mode is ignored.
            systemEventProxy.PowerModeChanged += (mode=>
            {
                if (mode == Microsoft.Win32.PowerModes.Suspend)                
                    if (Sleep != null)
                    {
                        Sleep();
                    }                
            });

            systemEventProxy.DisplaySettingsChanged += () =>
                {
                    // The live values are read and the cache is updated only while
                    // ScreenInfoChanged has a subscriber. Without one, the cache keeps older
                    // values and the next change is measured against those.
                    if (ScreenInfoChanged != null)
                    {                        
                        Double sw = systemParameterProxy.PrimaryScreenWidth;
                        Double sh = systemParameterProxy.PrimaryScreenHeight;
                        Rect wa = systemParameterProxy.WorkArea;
                        // Small noise does not count. A width going from 1920 to 1920.005 differs
                        // by less than 0.01, so no event is raised.
                        if (IsDifferent(sw, screenWidth) || IsDifferent(sh, screenHeight) || IsDifferent(wa, workArea))
                        {
                            screenWidth = sw;
                            screenHeight = sh;
                            workArea = wa;
                            ScreenInfoChanged(new LocalScreenInfo(){Width = screenWidth, Height = screenHeight, WorkArea = workArea});
                        }
                    }

                };

            systemEventProxy.NetworkAvailabilityChanged += (available =>
            {
                Logger.Debug("Network Availability changed: available = {0}", available);
                // Every change cancels the pending notification, and a change to unavailable
                // starts a new 10-second countdown. A restore within 10 seconds suppresses the
                // event, and going off, on, off restarts the wait.
                CancelNetworkUnavailableNotification();
                if (!available)
                {
                    NotifyNetworkUnavailableAfterDelay();
                }
            });

            systemEventProxy.SessionSwitched += (reason =>
                {
                    Logger.Debug("SessionSwitched: {0}", reason);
                    if (SessionSwitched != null)
                        SessionSwitched();
                });

            screenSaverDetector.StatusChanged += (on =>
            {
                if (on)
                {
                    if (ScreenSaverActivated != null)
                        ScreenSaverActivated();
                }
                else
                {
                    if (ScreenSaverDeactivated != null)
                        ScreenSaverDeactivated();
                }
            });
        }

        /// <summary>
        /// Records the baseline first, so the first display change is compared with real values and
        /// not with zeros. Only then does it start the event proxy and the polling.
        /// </summary>
        public void Initialize()
        {
            screenWidth = systemParameterProxy.PrimaryScreenWidth;
            screenHeight = systemParameterProxy.PrimaryScreenHeight;
            workArea = systemParameterProxy.WorkArea;
            systemEventProxy.Initialize();            
            // One second times 1000 gives a 1000 ms polling interval.
            screenSaverDetector.StartPolling(ScreenSaverPollingIntervalSeconds * 1000);
        }

        public void Shutdown()
        {
            systemEventProxy.Shutdown();
            screenSaverDetector.StopPolling();
        }

        /// <summary>
        /// Reads the live values without updating the cache that display-change detection compares
        /// against.
        /// </summary>
        public LocalScreenInfo GetScreenInfo()
        {
            return new LocalScreenInfo(){WorkArea = systemParameterProxy.WorkArea, Width = systemParameterProxy.PrimaryScreenWidth, Height = systemParameterProxy.PrimaryScreenHeight};
        }

        private void NotifyNetworkUnavailableAfterDelay()
        {
            // Fires after 10,000 ms on immediateThreadWorker. The callback clears the field under
            // the same lock that cancellation uses.
            networkUnavailableNotifier = scheduler.RunAfterMillis(NotifyAfterSeconds * 1000, immediateThreadWorker, () =>
                {
                    lock (this)
                    {
                        if (NetworkUnavailable != null)
                        {
                            NetworkUnavailable();
                        }
                        networkUnavailableNotifier = null;
                    }
                });
        }

        private void CancelNetworkUnavailableNotification()
        {
            lock (this)
            {
                if (networkUnavailableNotifier != null)
                {
                    networkUnavailableNotifier.Cancel();
                    networkUnavailableNotifier = null;
                }
            }
        }

        private Boolean IsDifferent(Double a, Double b)
        {
            // The tolerance is strict: a difference of exactly 0.01 counts as unchanged.
            return Math.Abs(a - b) > .01;
        }

        private Boolean IsDifferent(Rect a, Rect b)
        {
            // A change in any one of size or position counts as a change of the whole work area.
            return (IsDifferent(a.Width, b.Width) ||
                    IsDifferent(a.Height, b.Height) ||
                    IsDifferent(a.X, b.X) ||
                    IsDifferent(a.Y, b.Y));

        }
    }
}
