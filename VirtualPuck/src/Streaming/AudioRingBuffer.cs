/*
 * Cuts a continuous stream of captured bytes into fixed-size frames held in a reusable array of
 * AudioFrame slots. Each frame is stamped with a presentation time when it receives its first
 * bytes. Write fills the slot at the write index; each time a slot fills, it advances that index
 * and queues a frame number. A consumer waits with WaitForFrameCaptured, then calls ReadFrame,
 * which returns a copy of the oldest full slot and clears it. Both indices keep growing and map to
 * slots by modulo. AllocateBuffers must run before an enabled Write or ReadFrame. Disabling, or
 * calling Flush, resets the indices and frame numbers to zero.
 */
using NLog;
using Streamer;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace VirtualPuck.Streaming
{
    public class AudioRingBuffer : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private AudioFrame[] buffers;
        private int bufferSize;
        private long inBufferIndex;
        private long outBufferIndex;
        private int frameIndex;
        private bool enabled;
        private FramePtsCounter framePtsCounter;

        /// <summary>
        /// Bounded to 100 entries: once 100 frame numbers wait unread, Write blocks for up to 5000
        /// ms and then throws TimeoutException.
        /// </summary>
        private readonly BlockingCollection<int> capturedFrameQueue = new BlockingCollection<int>(100);
        /// <summary>
        /// Last queue depth that was logged, so lag is reported only at multiples of five and only
        /// while the queue grows.
        /// </summary>
        private int lastReportedAudioLagThreshold;

        public AudioRingBuffer(FramePtsCounter framePtsCounter)
        {
            this.framePtsCounter = framePtsCounter;
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // Only a change from true to false flushes; enabling never clears anything.
                bool needsFlush = false;

                if (enabled == true && value == false)
                {
                    needsFlush = true;
                }

                enabled = value;

                if (needsFlush)
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Replaces all slots and resets the read and write indices; frameIndex and the queue keep
        /// their values.
        /// </summary>
        public void AllocateBuffers(int bufferSize, int bufferCount)
        {
            this.bufferSize = bufferSize;

            buffers = new AudioFrame[bufferCount];

            for (int i = 0; i < bufferCount; ++i)
            {
                buffers[i] = new AudioFrame(bufferSize);
            }

            // write index points to 0th index
            inBufferIndex = 0;
            outBufferIndex = 0;
        }

        public void Write(byte[] data, int length)
        {
            long sourceRemainingLength = length;
            long sourceConsumedLength = 0;

            while (enabled && sourceRemainingLength > 0)
            {
                // The index maps to a slot by modulo; with 4 slots, index 5 gives slot 1.
                AudioFrame inBuffer = buffers[inBufferIndex % buffers.Length];
                MemoryStream inBufferStream = inBuffer.stream;

                // Assigned once per frame on its first write, so a frame's PTS reflects when its
                // first bytes arrived.
                if (false == inBuffer.IsPtsAssigned)
                {
                    inBuffer.Pts = framePtsCounter.GetNextAudioPts();
                }

                // For example, with a 1024-byte frame at position 1000 and 100 bytes left, 24
                // bytes are copied here and the remaining 76 go into the next slot.
                long bytesToCopy = Math.Min(sourceRemainingLength, inBufferStream.Capacity - inBufferStream.Position);

                // A slot still full at this point has not yet been consumed by ReadFrame, which
                // resets slots after copying them, so writing has caught up with reading around
                // the ring.
                if ((inBufferStream.Capacity - inBufferStream.Position) == 0)
                {
                    throw new InsufficientMemoryException("Unable to write to an already full buffer");
                }

                inBufferStream.Write(data, (int)sourceConsumedLength, (int)bytesToCopy);

                sourceRemainingLength -= bytesToCopy;
                sourceConsumedLength += bytesToCopy;

                if (inBufferStream.Position == inBufferStream.Capacity)
                {
                    // increase inBufferIndex
                    ++inBufferIndex;

                    // Numbers frames in the order they filled; the consumer still takes the data
                    // itself from ReadFrame.
                    if (!capturedFrameQueue.TryAdd(frameIndex, 5000))
                    {
                        throw new TimeoutException("Audio Ring Buffer failed to add frame to the Captured Frame Queue");
                    }
                    ++frameIndex;
                }
            }
        }

        // read an audio segment with PCM format size of bufferSize
        public AudioFrame ReadFrame()
        {
            // Equal indices mean no full frame, so callers should check ReadyToRead or wait on the
            // queue first.
            if (inBufferIndex == outBufferIndex)
            {
                throw new EndOfStreamException("No audio data available to consume");
            }

            AudioFrame outBuffer = buffers[outBufferIndex % buffers.Length];
            MemoryStream outBufferStream = outBuffer.stream;

            if (outBufferStream.Position != outBufferStream.Capacity)
            {
                throw new EndOfStreamException("Not enough audio data available to consume");
            }

            ++outBufferIndex;

            // Hand off the audio data to the transmitter by cloning the frame.
            AudioFrame outputFrame = outBuffer.CloneFrame();

            // Reset the memory stream to 0 length.
            outBuffer.Reset();

            return outputFrame;
        }

        public bool ReadyToRead
        {
            get
            {
                return enabled && inBufferIndex > outBufferIndex;
            }

        }

        public void Flush()
        {
            if (buffers != null)
            {
                foreach (AudioFrame buffer in buffers)
                {
                    buffer.Reset();
                }
            }


            // Indices and frame numbers restart at zero, so the next frame written goes into slot
            // 0.
            inBufferIndex = 0;
            outBufferIndex = 0;
            frameIndex = 0;
        }

        public long NumberOfPacketsAvailable
        {
            get
            {
                return inBufferIndex - outBufferIndex;
            }

        }

        /// <summary>
        /// Returns false when waitMs passes with nothing queued. item is only a frame number.
        /// </summary>
        public bool WaitForFrameCaptured(out int item, int waitMs)
        {
            ReportEncodeTransmitLag();
            return (capturedFrameQueue.TryTake(out item, waitMs));
        }

        /// <summary>
        /// Trace: depth 5 is logged, then 10 is logged; a later 5 is not logged but lowers the mark
        /// to 5, and 0 logs the catch-up and resets the mark. Depths that are not multiples of five
        /// change nothing.
        /// </summary>
        private void ReportEncodeTransmitLag()
        {
            var queueCount = capturedFrameQueue.Count;
            if (queueCount > 0)
            {
                // report the number of assets that remain to transmit
                // at every fifth threshold
                if (queueCount % 5 == 0)
                {
                    if (queueCount > lastReportedAudioLagThreshold)
                    {
                        logger.Debug("Audio encode/transmit is lagging. Transmit requests remaining: {0}", queueCount);
                    }
                    lastReportedAudioLagThreshold = queueCount;
                }
            }
            else if (lastReportedAudioLagThreshold > 0 && queueCount == 0)
            {
                // caught back up
                logger.Debug("Audio encode/transmit has caught back up!");
                lastReportedAudioLagThreshold = 0;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Runs once. It disposes every frame slot and the queue, after which Write and ReadFrame
        /// can no longer use them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (buffers != null)
                    {
                        for(int i = 0; i < buffers.Length; ++i)
                        {
                            buffers[i].Dispose();
                            buffers[i] = null;
                        }
                        buffers = null;
                    }

                    capturedFrameQueue.Dispose();
                }

                disposedValue = true;
            }
        }
                
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;
        #endregion
    }
}
