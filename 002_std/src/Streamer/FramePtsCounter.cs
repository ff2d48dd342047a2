namespace Streamer
{
    /// <summary>
    /// Wraps a native counter structure; every accessor dereferences the pointer directly, with no
    /// null check of its own.
    /// </summary>
    public class FramePtsCounter
    {
        unsafe FramePtsCounterInternal* _framePtsCounter;

        /// <summary>
        /// Writes straight into native memory, so the value is seen by native code that receives
        /// this object.
        /// </summary>
        public void SetAudioCaptureLatency(int value) {
            unsafe {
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

        public int GetAudioIncrement() {
            unsafe {
                return _framePtsCounter->audioIncrement;
            }
        }
    }
}
