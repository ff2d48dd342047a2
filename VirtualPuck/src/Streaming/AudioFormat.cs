/*
 * Holds the rate, channel count and sample size of a stream, and reduces the bit depth plus a
 * float flag to one small format identifier.
 */
using CSCore.SoundIn;
using CSCore.Streams;
using CSCore;

namespace VirtualPuck.Streaming
{
    public class AudioFormat
    {
        private int samplingRate;
        private int channels;
        private int format_identifier;
        private int bytesPerSample;

        public int SamplingRate
        {
            get { return samplingRate; }
        }

        public int Channels
        {
            get { return channels; }
        }

        public int FormatIdentifier
        {
            get { return format_identifier; }
        }

        public int BytesPerSample
        {
            get { return bytesPerSample; }
        }

        /// <summary>
        /// Mapping: 8 bits gives 0, 16 gives 1, 32-bit integer gives 2 and 32-bit float gives 3.
        /// isFloat matters only at 32 bits, and any other depth, such as 24, keeps the default of
        /// 0.
        /// </summary>
        public AudioFormat(int samplingRate, int channels, int bitsPerSample, bool isFloat)
        {
            this.samplingRate = samplingRate;
            this.channels = channels;
            // Integer division, so 24 bits gives 3 bytes.
            this.bytesPerSample = bitsPerSample / 8;

            if (bitsPerSample == 8)
            {
                format_identifier = 0;
            }
            else if (bitsPerSample == 16)
            {
                format_identifier = 1;
            }
            else if (bitsPerSample == 32 && !isFloat)
            {
                format_identifier = 2;
            }
            else if (bitsPerSample == 32 && isFloat)
            {
                format_identifier = 3;
            }
        }
    }
}
