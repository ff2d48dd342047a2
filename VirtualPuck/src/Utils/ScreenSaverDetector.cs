/*
 * Polls whether a screensaver is running and raises StatusChanged only when that state flips.
 * StartPolling records the current state and then enables a repeating timer. Each tick compares a
 * fresh reading with the stored one, stores it, and on a change logs the transition and notifies
 * subscribers. StopPolling only disables the timer and keeps the last stored state.
 */
using System;
using System.Timers;
using NLog;
using Timer = System.Timers.Timer;

namespace VirtualPuck.Utils
{
    public class ScreenSaverDetector
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private readonly ISystemParameterProxy systemParameterProxy;
        private Timer timer;
        private bool screenSaverStatus;

        public virtual event Action<bool> StatusChanged;

        public ScreenSaverDetector(ISystemParameterProxy systemParameterProxy)
        {
            this.systemParameterProxy = systemParameterProxy;
            timer = new Timer()
            {
                AutoReset = true,
                Enabled = false
            };
            // Ticks run on a thread-pool thread, so subscribers are called off the UI thread.
            timer.Elapsed += (sender, args) =>
            {
                bool status = IsScreenSaverRunning();
                bool statusChanged = status != screenSaverStatus;
                screenSaverStatus = status;

                if (statusChanged)
                {
                    if (screenSaverStatus)
                    {
                        logger.Debug("Screensaver ON");
                    }
                    else
                    {
                        logger.Debug("Screensaver OFF");
                    }

                    if (StatusChanged != null) StatusChanged(screenSaverStatus);
                }
            };
        }

        public virtual void StartPolling(int intervalMillis)
        {
            // Seeding the stored state here keeps the first tick from reporting a screensaver that
            // was already on as a change.
            screenSaverStatus = IsScreenSaverRunning();
            timer.Interval = intervalMillis;
            timer.Enabled = true;
        }

        public virtual void StopPolling()
        {
            timer.Enabled = false;
        }

        public virtual bool IsScreenSaverRunning()
        {
            return systemParameterProxy.IsScreenSaverRunning;
        }
    }
}
