/*
 * Keeps audio timestamp state in an unmanaged block and hands out one presentation timestamp per
 * audio frame. The block is allocated and zero-initialized in the constructor and freed only by
 * the finalizer. The setters configure the increment and latency, and ResetAudioFramesCounted
 * restarts the sequence.
 */
using System.Runtime.InteropServices;

namespace Streamer
{
    public class FramePtsCounter
    {
        unsafe FramePtsCounterInternal* _framePtsCounter;

        public FramePtsCounter()
        {
            unsafe
            {
                _framePtsCounter = (FramePtsCounterInternal*)Marshal.AllocHGlobal(sizeof(FramePtsCounterInternal));
                *_framePtsCounter = new FramePtsCounterInternal();
            }
        }

        ~FramePtsCounter()
        {
            unsafe
            {
                Marshal.FreeHGlobal((System.IntPtr)_framePtsCounter);
            }
        }

        /// <summary>
        /// The pts of the next audio frame: one increment per frame counted so far, less the
        /// capture latency, since captured sound reaches us that much after it was played.
        /// </summary>
        public long GetNextAudioPts()
        {
            unsafe
            {
                // Example: with increment 21 and latency 100, the first frame gets -100, then -79
                // and -58, so early pts can be negative.
                long pts = _framePtsCounter->audioFramesCounted * _framePtsCounter->audioIncrement
                           - _framePtsCounter->audioCaptureLatency;
                _framePtsCounter->audioFramesCounted++;
                return pts;
            }
        }

        public void SetAudioCaptureLatency(int value) {
            unsafe {
                // Takes effect on the next GetNextAudioPts call; frames already stamped keep their
                // values.
                _framePtsCounter->audioCaptureLatency = value;
            }
        }

        public int GetAudioCaptureLatency() {
            unsafe {
                return _framePtsCounter->audioCaptureLatency;
            }
        }

        public void SetAudioIncrement(int value) {
            unsafe {
                _framePtsCounter->audioIncrement = value;
            }
        }

        /// <summary>
        /// Leaves the increment and latency alone, so only the frame sequence restarts.
        /// </summary>
        public void ResetAudioFramesCounted() {
            unsafe {
                _framePtsCounter->audioFramesCounted = 0;
            }
        }

        public int GetAudioIncrement() {
            unsafe {
                return _framePtsCounter->audioIncrement;
            }
        }
    }
}
