/*
 * Holds timer-queue handles and a timer-resolution value, and on dispose stops the timer and ends
 * the resolution period. StopTimer tears down the queue only when both handles are set, then
 * clears them so a later call does nothing.
 */
using System;
using Streamer;

namespace MediaTimer
{
    public class MediaTimer : IDisposable
    {
        private UInt32 targetResolution;
        private UInt32 actualResolution;

        private Streamer.ScreenCaptureStreamer streamer;
        private MediaTimerDelegate del;
        unsafe private void* timerQueueHandle = null;
        unsafe private void* timerHandle = null;

        public MediaTimer() {
            this.targetResolution = 1;
            this.actualResolution = 0;
        }

        /// <summary>
        /// Calls timeEndPeriod only for a nonzero resolution and then zeroes it, so repeated calls
        /// end the period at most once.
        /// </summary>
        public void EndResolution() {
            if (0 != actualResolution) {
                NativeMethods.timeEndPeriod(actualResolution);
                actualResolution = 0;
            }
        }

        /// <summary>
        /// Stores the streamer and clears the timer handle; with timerHandle null, StopTimer leaves
        /// the queue handle untouched.
        /// </summary>
        public unsafe void SetExpireCallback(Streamer.ScreenCaptureStreamer streamer)
        {

            this.streamer = streamer;

            this.timerHandle = null;


        }

        public void StopTimer() {
            unsafe
            {
                if (timerQueueHandle != null)
                {
                    if (timerHandle != null)
                    {

                        // cancel async callback
                        NativeMethods.DeleteTimerQueueTimer(timerQueueHandle, timerHandle, -1);

                        //await block for timer to complete all queued callbacks
                        NativeMethods.DeleteTimerQueueEx(timerQueueHandle, -1);

                        timerQueueHandle = null;
                        timerHandle = null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs both steps whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            StopTimer();
            EndResolution();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
