/*
 * Assembles a StreamingConfig from three sources: built-in defaults, overrides read from the
 * Windows registry store, and three values (audio switch, streaming mode, stream size) that are
 * held only in this object. Each numeric getter asks the store for its value on every
 * GetStreamingConfig call. When the store returns -1, which marks a value as not set, the getter
 * falls back to the matching constant; the key-frame interval instead falls back on any negative
 * value. Public members are virtual, so a subclass or test double can replace the whole config or
 * single inputs.
 */
using System;

namespace VirtualPuck.Streaming
{
    public class StreamingConfigBuilder
    {
        /// <summary>
        /// Fallback values, used when the store answers -1 for the matching setting.
        /// </summary>
        public const Int32 DefaultFrameRate = 15;
        public const Int32 DefaultBitRate = 25000000;
        public const Double DefaultKeyFrameSeconds = 5.0;
        /// <summary>
        /// This default equals the not-set marker, so an unset qmin and a stored -1 both end up as
        /// -1.
        /// </summary>
        public const Int32 DefaultQmin = -1;
        public const Int32 DefaultQmax = 40;
        public const Boolean DefaultAudioEnabled = false;

        public const Utils.StreamingMode DefaultStreamingMode = Utils.StreamingMode.TCP_VIDEO;

        public const Int32 DefaultAudioCaptureLatency = 100;
        public const int DefaultAudioSamplingRate = 48000;
        public const int DefaultAudioBitRate = 96000;
        public const int DefaultAudioChannelCount = 2;
        public const int DefaultAudioBufferSizeMilliseconds = 5000;

        /// <summary>
        /// Source of every override. No getter checks ranges, so any stored value other than the
        /// fallback marker is passed through unchanged.
        /// </summary>
        readonly Config.WindowsRegistryConfigStore registry;

        bool audioEnabled = false;
        Utils.StreamingMode streamingMode;

        /// <summary>
        /// Stream size starts at 1280x720 and never comes from the registry; callers change it
        /// through StreamSize before building a config.
        /// </summary>
        Utils.ScreenSizeScaler.Rect streamSize = new Utils.ScreenSizeScaler.Rect() { Width = 1280, Height = 720 };
        public StreamingConfigBuilder(Config.WindowsRegistryConfigStore registry) {
            this.registry = registry;

            audioEnabled = DefaultAudioEnabled;
            streamingMode = DefaultStreamingMode;
        }

        public virtual StreamingConfig GetStreamingConfig()
        {
            // Width and height are read from StreamSize at call time, so a size set earlier is
            // used. Streaming mode is passed as the enum's integer value.
            StreamingConfig config = new StreamingConfig()
            {
                streamHeight = StreamSize.Height,
                streamWidth = StreamSize.Width,
                frameRate = GetFrameRate(),
                videoBitRate = GetBitRate(),
                keyFrameSeconds = GetKeyFrameSeconds(),
                qMax = GetQmax(),
                qMin = GetQmin(),
                profilingEnabled = registry.GetStreamingProfiling(),
                tracingEnabled = registry.GetStreamingTracing(),
                audioEnabled = AudioEnabled,
                streamingMode = (Int32)ConfiguredStreamingMode,
                audioCaptureLatency = GetAudioCaptureLatency(),
                desiredAudioSamplingRate = GetAudioSamplingRate(),
                desiredAudioChannels = GetAudioChannelCount(),
                desiredAudioBitRate = GetAudioBitRate(),
                desiredAudioBufferSize = GetAudioBufferSizeMilliseconds(),
                capturedSampleFormat = 1 //Float
            };

            return config;
        }

        public virtual bool AudioEnabled
        {
            get { return audioEnabled; }
            set { audioEnabled = value; }
        }

        public virtual Utils.StreamingMode ConfiguredStreamingMode
        {
            get { return streamingMode; }
            set { streamingMode = value; }
        }

        public virtual Utils.ScreenSizeScaler.Rect StreamSize
        {
            get { return streamSize; }
            set { streamSize = value; }
        }

        private Int32 GetFrameRate()
        {
            Int32 frameRateOverride = registry.StreamingFrameRate();
            // Example: a stored 30 yields 30, and a stored -1 yields 15. Only -1 means unset, so 0
            // or other negative values pass through as they are.
            return frameRateOverride != -1 ? frameRateOverride : DefaultFrameRate;
        }

        private Int32 GetBitRate()
        {
            Int32 bitRateOverride = registry.StreamingBitRate();
            return bitRateOverride != -1 ? bitRateOverride : DefaultBitRate;
        }

        private Double GetKeyFrameSeconds()
        {
            Double value = registry.StreamingKeyFrameSeconds();
            // Uses a sign test instead of the -1 marker: a stored -2.5 yields 5.0, while a stored
            // 0 is kept as 0.
            return !(value < 0) ? value : DefaultKeyFrameSeconds;
        }

        private Int32 GetQmax()
        {
            Int32 value = registry.StreamingQmax();
            return value != -1 ? value : DefaultQmax;
        }

        private Int32 GetQmin()
        {
            Int32 value = registry.StreamingQmin();
            return value != -1 ? value : DefaultQmin;
        }

        private Int32 GetAudioCaptureLatency()
        {
            Int32 value = registry.StreamingAudioCaptureLatency();
            return value != -1 ? value : DefaultAudioCaptureLatency;
        }

        private Int32 GetAudioSamplingRate()
        {
            Int32 value = registry.StreamingAudioSamplingRate();
            return value != -1 ? value : DefaultAudioSamplingRate;
        }

        private Int32 GetAudioBitRate()
        {
            Int32 value = registry.StreamingAudioBitRate();
            return value != -1 ? value : DefaultAudioBitRate;
        }

        private Int32 GetAudioChannelCount()
        {
            Int32 value = registry.StreamingAudioChannelCount();
            return value != -1 ? value : DefaultAudioChannelCount;
        }

        private Int32 GetAudioBufferSizeMilliseconds()
        {
            Int32 value = registry.StreamingAudioBufferSizeMilliseconds();
            return value != -1 ? value : DefaultAudioBufferSizeMilliseconds;
        }
    }
}
