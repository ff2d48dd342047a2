using CSCore;
using CSCore.SoundOut;
using System;
using System.Linq;
using System.Threading;

namespace VirtualPuck.Streaming
{
    /// <summary>
    /// This clas provides a way to supply audio capture with a consistent, silent, audio signal in
    /// order to usher it unstick from its initialization phase (for applications which fail to
    /// output audio until explicitly asked to do so).
    /// </summary>
    public class SilencePlayer : IDisposable
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private ISoundOut soundOut;
        private IWaveSource soundSource;

        #region IDisposable Support
        private bool disposedValue;

        public SilencePlayer()
        {
        }

        public void Start()
        {
            soundOut = GetSoundOut();
            soundSource = GetSoundSource();
            soundOut.Initialize(soundSource);
            // Volume is kept low; the signal is all zeros anyway, so only the running output
            // matters, not what is heard.
            soundOut.Volume = 0.1f;
            soundOut.Stopped += SoundOut_Stopped;
            // Play is called last, after Initialize and the Stopped handler are attached, so the
            // stop event is never missed.
            soundOut.Play();
        }

        private void SoundOut_Stopped(object sender, PlaybackStoppedEventArgs e)
        {
            logger.Debug("Silent Audio Stopped.");
        }

        public void Stop()
        {
            if (soundOut != null)
            {
                // Stop is only called when playback is running; Dispose runs in either case.
                if (soundOut.PlaybackState != PlaybackState.Stopped)
                {
                    soundOut.Stop();
                }
                // The fields are not cleared, so Start must be called again before this object can
                // play a second time.
                soundOut.Dispose();
            }
            if (soundSource != null)
            {
                soundSource.Dispose();
            }


        }
        private ISoundOut GetSoundOut()
        {
            // WASAPI shared mode is used when the platform supports it, with DirectSound as the
            // fallback; both use 500 ms latency.
            if (WasapiOut.IsSupportedOnCurrentPlatform)
                return new WasapiOut(false, CSCore.CoreAudioAPI.AudioClientShareMode.Shared, 500, ThreadPriority.Normal);
            else
                return new DirectSoundOut(500, ThreadPriority.Normal);
        }

        private IWaveSource GetSoundSource()
        {
            // Loop keeps the endless source going even if the output asks for a restart.
            return new SilenceGenerator().Loop();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Stop();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion IDisposable Support

        // A dead simple utility class to generate raw audio byte-stream. It will serve as our stub audio source.
        class SilenceGenerator : IWaveSource
        {
            /// <summary>
            /// Format is 1000 Hz, 16-bit, mono, which is 2000 bytes per second of silence.
            /// </summary>
            private readonly WaveFormat _waveFormat = new WaveFormat(1000, 16, 1);

            public int Read(byte[] buffer, int offset, int count)
            {
                // Every read fills the requested range with zeros and reports it all as read, so
                // the source never ends.
                Array.Clear(buffer, offset, count);
                return count;
            }

            public WaveFormat WaveFormat
            {
                get { return _waveFormat; }
            }

            public long Position
            {
                // Reports -1 and refuses seeking because the stream has no position or length.
                get { return -1; }
                set { throw new InvalidOperationException(); }
            }

            public long Length
            {
                get { return -1; }
            }

            public bool CanSeek
            {
                get { return false; }
            }

            protected virtual void Dispose(bool disposing)
            {
            }

            public void Dispose()
            {
                Dispose(true);
            }
        }
    }
}
