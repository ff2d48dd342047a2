using System;
using System.Threading;
using NLog;

namespace VirtualPuck.Application
{
    /// <summary>
    /// Holds a named system-wide mutex used to detect another running copy.
    /// </summary>
    public class MutexGrabulator : IDisposable
    {
        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly Mutex mutex;
        private bool disposedValue;

        public MutexGrabulator()
        {
            try
            {
                // The name is shared by all copies for the current user session; changing it
                // breaks detection against already running copies.
                mutex = new Mutex(false, "Fenvalor Virtual Puck Windows Client!!!1");
                Logger.Debug("Successfully created mutex");
            }
            catch (Exception e)
            {
                Logger.ErrorException("Unexpected error when trying to instantiate a new mutex.", e);
            }
        }

        /// <summary>
        /// Returns false only when another copy holds the lock; any failure falls back to true so
        /// the app still starts.
        /// </summary>
        public virtual bool GrabLock()
        {
            if (mutex == null)
            {
                // If the mutex wasn't able to be initialized, go ahead and proceed
                return true;
            } else {
                try
                {
                    // Grab the lock waiting a really short time.
                    // (Wait any longer and windows becomes unresponsive to button presses while waiting for lock.)
                    return mutex.WaitOne(500, false);
                } catch (Exception e)
                {
                    // Fallback: Fail gracefully by returning true for the lock.
                    // Worst case scenario, user has a double-tray-icon prob until restart.
                    Logger.ErrorException("Unexpected error when trying mutex.WaitOne().", e);
                    return true;
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose throws here if the constructor failed and mutex is null.
                    mutex.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

    }
}
