/*
 * Records whatever Windows is playing through WASAPI loopback capture and passes it in chunks into
 * an AudioRingBuffer. The constructor prefers an active playback device whose name contains a
 * fixed string, initializes capture, and wraps the capture in a sample-to-wave conversion chain.
 * It then derives an AudioFormat from that chain and sizes a read buffer. SinkAudio attaches the
 * DataAvailable handler and Start begins capture; each event copies converted bytes into the ring
 * buffer, and into a WaveWriter when one is set. Stop detaches the handler, ends capture and
 * disables the ring buffer, which flushes it. This class never allocates or enables the ring
 * buffer; whoever holds Buffer does that.
 */
using System;
using System.Linq;
using CSCore.SoundIn;
using CSCore.Streams;
using CSCore.CoreAudioAPI;
using CSCore;
using CSCore.Codecs.WAV;
using NLog;
using VirtualPuck.Config;
using Streamer;

namespace VirtualPuck.Streaming
{
    class AudioCapture : IAudioCapture, IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public AudioCapture(WindowsRegistryConfigStore registry, FramePtsCounter framePtsCounter, int latency)
        {
            // latency is in milliseconds and is passed directly to WasapiLoopbackCapture.
            logger.Debug("Attempting to AudioCapture.wasapiLoopbackCapture configured with a latency of {0} ms", latency);
            wasapiCaptureDevice = new WasapiLoopbackCapture(latency);

            // When no active playback device matches, capture keeps the device it was created
            // with.
            MMDevice theMMDevice = GetVpMMDevice();
            if(theMMDevice != null)
            {
                logger.Debug("Setting WASAPI capture device to the Virtual PUCK device: {0}", theMMDevice.FriendlyName);
                wasapiCaptureDevice.Device = theMMDevice;
            }

            // Initialize runs after Device is set, so the chosen device is the one that gets
            // opened.
            wasapiCaptureDevice.Initialize();

            captureSource = new SoundInSource(wasapiCaptureDevice);

            // The rest of the constructor inspects this converted source, not the raw device
            // format, so AudioFormat describes the bytes that the handler actually reads.
            IWaveSource sampleSource = captureSource.ToSampleSource().ToWaveSource();
            waveSource = sampleSource;

            // Stays false for PCM and for any unknown tag. Only an Extensible format whose
            // subformat is IEEE float sets it.
            bool floatingPoint = false;
            var wave = waveSource.WaveFormat;
            if(waveSource.WaveFormat.WaveFormatTag == AudioEncoding.Pcm)
            {
                 logger.Debug("AudioFormat is PCM");
            }
            else if(waveSource.WaveFormat.WaveFormatTag == AudioEncoding.Extensible)
            {
                logger.Debug("AudioFormat is Extensible");
                // Determine if subformat is float
                var fmt = (WaveFormatExtensible)waveSource.WaveFormat;
                Guid id = fmt.SubFormat;
                floatingPoint = id.Equals(AudioSubTypes.IeeeFloat);
            }
            else
            {
                logger.Debug("AudioFormat is not PCM or Extensible, it is: {0}", waveSource.WaveFormat.WaveFormatTag.ToString());
            }

            int channels = wave.Channels;
            int samplingRate = wave.SampleRate;
            int bitsPerSample = wave.BitsPerSample;
            this.format = new AudioFormat(samplingRate, channels, bitsPerSample, floatingPoint);

            // Holds two seconds of audio in the converted format. For example, 48000 Hz, 2
            // channels and 32 bits give 384000 bytes per second, so the buffer is 768000 bytes.
            // Each event reads up to that much.
            this.buffer = new byte[wave.BytesPerSecond * 2];

            // Until the owner allocates and enables it, Write on this ring buffer copies nothing,
            // because its loop needs enabled to be true.
            this.frameBuffer = new AudioRingBuffer(framePtsCounter);
        }

        public IWaveSource AudioSource
        {
            get { return waveSource; }
        }

        /// <summary>
        /// Each call adds another subscription, so every call needs a matching UnsinkAudio.
        /// </summary>
        public void SinkAudio()
        {
            failedTransferringAudio = false;
            captureSource.DataAvailable += CaptureDataAvailableHandler;
        }

        public void UnsinkAudio()
        {
            captureSource.DataAvailable -= CaptureDataAvailableHandler;
        }

        /// <summary>
        /// Pulls from the converted wave source rather than from args. When the ring buffer throws,
        /// for example on a full slot or a queue timeout, its contents are flushed and capture
        /// carries on with an empty buffer.
        /// </summary>
        public void CaptureDataAvailableHandler(object sender, DataAvailableEventArgs args)
        {
            // read may be shorter than the buffer, so only that many bytes are passed on.
            int read = waveSource.Read(buffer, 0, buffer.Length);

            if (waveWriter != null)
            {
                waveWriter.Write(buffer, 0, read);
            }

            try
            {
                frameBuffer.Write(buffer, read);
            }
            catch (Exception e)
            {
                logger.Error("Failed transferring captured samples to stream!: {0}\nFlushing captured audio...", e);
                frameBuffer.Flush();
            }
        }

        public AudioRingBuffer Buffer
        {
            get { return frameBuffer; }
        }

        public AudioFormat Format
        {
            get { return format; }
        }

        /// <summary>
        /// Bytes reach the ring buffer only while SinkAudio's subscription is in place.
        /// </summary>
        public void Start()
        {
            wasapiCaptureDevice.Start();
            isCapturing = true;
            logger.Debug("Started audio capture.");
        }

        /// <summary>
        /// Works whether or not Start ran. Removing the handler and closing the writer happen every
        /// time, while stopping the device happens only after a Start.
        /// </summary>
        public void Stop()
        {
            UnsinkAudio();

            if (waveWriter != null)
            {
                waveWriter.Dispose();
                waveWriter = null;
            }

            if (isCapturing)
            {
                wasapiCaptureDevice.Stop();
                // Turning Enabled from true to false flushes the ring buffer, discarding any
                // frames that have not been read.
                frameBuffer.Enabled = false;
                isCapturing = false;
                logger.Debug("Stopped audio capture.");
            }
        }

        public bool IsCapturing
        {
            get { return isCapturing; }
        }

        private static string VpDeviceName = "Fenvalor Virtual PUCK";

        /// <summary>
        /// Searches only active playback endpoints, because loopback records output. It returns the
        /// first endpoint whose friendly name contains VpDeviceName, or null when none does.
        /// </summary>
        private static MMDevice GetVpMMDevice()
        {
            MMDevice theMMDevice = null;

            using(MMDeviceEnumerator devices = new MMDeviceEnumerator())
            {
                using (MMDeviceCollection collection = devices.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active))
                {
                    theMMDevice = collection.FirstOrDefault(d => d.FriendlyName.Contains(VpDeviceName));
                }
            }
            
            return theMMDevice;
        }

        #region IDisposable Support

        /// <summary>
        /// Runs once, guarded by disposedValue. It disposes the source, the writer, the device and
        /// the ring buffer in that order, without calling Stop first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if(captureSource != null)
                    {
                        captureSource.Dispose();
                        captureSource = null;
                    }

                    if(waveWriter != null)
                    {
                        waveWriter.Dispose();
                        waveWriter = null;
                    }

                    if(wasapiCaptureDevice != null)
                    {
                        wasapiCaptureDevice.Dispose();
                        wasapiCaptureDevice = null;
                    }

                    if (frameBuffer != null)
                    {
                        frameBuffer.Dispose();
                        frameBuffer = null;
                    }
                }

                buffer = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Captured Audio Variables

        WasapiLoopbackCapture wasapiCaptureDevice;
        SoundInSource captureSource;
        IWaveSource waveSource;
        WaveWriter waveWriter;
        byte[] buffer;
        AudioFormat format;

        AudioRingBuffer frameBuffer;

        bool isCapturing;
        bool failedTransferringAudio;
        bool disposedValue;

        #endregion

    }
}
