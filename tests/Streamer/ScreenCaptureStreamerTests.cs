/*
 * Tests ScreenCaptureStreamer against a StreamReceiver on loopback. The receiver reads each record
 * as a kind byte, a 64-bit pts and a length-prefixed payload. The tests check the send order and
 * pts values, the codes returned when no stream is prepared or the connection fails, and the
 * restart of the audio pts counter for each stream. They also check that an AudioRingBuffer frame
 * keeps its bytes when the ring is refilled, and that MouseInfoProvider reads the cursor type and
 * can be disposed twice.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MouseInfo;
using NLog;
using Streamer;
using VirtualPuck.Streaming;
using Xunit;

namespace VirtualPuck.Tests.Streamer
{
    public class ScreenCaptureStreamerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with an unprepared
        /// streamer.
        /// </summary>
        private readonly ScreenCaptureStreamer streamer = new ScreenCaptureStreamer(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// These values fix the expected numbers below. A frame rate of 10 gives video pts steps of
        /// 100 (0, then 100). A latency of 100 gives a first audio pts of -100. 48000 Hz with 20 ms
        /// frames gives 960 samples per audio frame.
        /// </summary>
        private static StreamingConfig Config() => new StreamingConfig
        {
            frameRate = 10,
            streamingMode = 1,
            audioEnabled = true,
            audioCaptureLatency = 100,
            desiredAudioSamplingRate = 48000
        };

        [Fact]
        public unsafe void SendsVideoAndAudioFramesToTheEndpointInOrder()
        {
            using (var receiver = new StreamReceiver())
            {
                streamer.InitializeAV();
                Assert.Equal(0, streamer.PrepareToStreamContent(receiver.Endpoint, Config()));
                // 960 = 48000 samples per second × 0.020 s, which matches the audio increment of
                // 20 asserted in a later test.
                Assert.Equal(960, streamer.GetAudioFrameSize());

                Assert.Equal(0, streamer.DoCaptureScreen());
                Assert.Equal(0, streamer.DoEncodeAndSendVideoFrame());
                Assert.Equal(0, streamer.DoCaptureScreen());
                Assert.Equal(0, streamer.DoEncodeAndSendVideoFrame());
                var audio = new byte[] { 1, 2, 3, 4 };
                // fixed pins the array so that its address can be passed as a byte pointer; the
                // pts comes from the streamer's own counter.
                fixed (byte* data = audio)
                    Assert.Equal(0, streamer.DoEncodeAndSendAudioFrame(data, 4, streamer.GetFramePtsCounter().GetNextAudioPts()));

                var first = receiver.Read();
                var second = receiver.Read();
                var third = receiver.Read();
                // The video payloads start with a 64-bit count, 1 and then 2. Their pts values 0
                // and 100 are 1000 ms divided by the frame rate of 10.
                Assert.Equal((1, 0L, 1L), (first.Kind, first.Pts, BitConverter.ToInt64(first.Payload, 0)));
                Assert.Equal((1, 100L, 2L), (second.Kind, second.Pts, BitConverter.ToInt64(second.Payload, 0)));
                Assert.Equal(2, third.Kind);
                // The first audio pts is minus the 100 ms capture latency, and its payload is the
                // four bytes sent.
                Assert.Equal(-100L, third.Pts);
                Assert.Equal(audio, third.Payload);

                streamer.EndStream();
                // Closed reads until the end of the stream, so it returns true only once EndStream
                // has closed the TCP connection.
                Assert.True(receiver.Closed());
            }
        }

        [Fact]
        public unsafe void WithoutAPreparedStreamEveryCallIsRefused()
        {
            // Before any prepare, the capture and send calls return -2, and the audio frame size
            // is -1.
            Assert.Equal(-2, streamer.DoCaptureScreen());
            Assert.Equal(-2, streamer.DoEncodeAndSendVideoFrame());
            Assert.Equal(-2, streamer.DoEncodeAndSendAudioFrame(null, 0, 0));
            Assert.Equal(-1, streamer.GetAudioFrameSize());

            // The port is free at this moment and then closed, so connecting to it fails.
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            // A failed prepare returns a negative code and leaves the streamer unprepared.
            Assert.True(streamer.PrepareToStreamContent("tcp://127.0.0.1:" + port, Config()) < 0);
            Assert.Equal(-2, streamer.DoCaptureScreen());

            using (var receiver = new StreamReceiver())
            {
                Assert.Equal(0, streamer.PrepareToStreamContent(receiver.Endpoint, Config()));
                Assert.Equal(0, streamer.EndStream());
                // A second EndStream also returns 0, and afterwards the streamer refuses calls as
                // it does before any prepare.
                Assert.Equal(0, streamer.EndStream());
                Assert.Equal(-2, streamer.DoCaptureScreen());
                Assert.Equal(-1, streamer.GetAudioFrameSize());
            }
        }

        [Fact]
        public void AudioPtsAdvanceOneFrameAtATimeFromTheLatencyAndStartAgainWithEachStream()
        {
            using (var receiver = new StreamReceiver())
            {
                Assert.Equal(0, streamer.PrepareToStreamContent(receiver.Endpoint, Config()));
                // The counter is fetched once and used again after the next prepare, so the same
                // object is reset rather than replaced.
                var counter = streamer.GetFramePtsCounter();

                Assert.Equal(100, counter.GetAudioCaptureLatency());
                Assert.Equal(20, counter.GetAudioIncrement());
                // Audio pts values start at -latency and rise by 20 per frame: -100, -80, -60.
                Assert.Equal(new[] { -100L, -80L, -60L },
                    new[] { counter.GetNextAudioPts(), counter.GetNextAudioPts(), counter.GetNextAudioPts() });
                streamer.EndStream();

                Assert.Equal(0, streamer.PrepareToStreamContent(receiver.Endpoint, Config()));
                // The new stream starts again at -100.
                Assert.Equal(-100L, counter.GetNextAudioPts());
                streamer.EndStream();
            }
        }

        [Fact]
        public void AnAudioFrameHandedOutKeepsItsBytesWhileTheRingIsRefilled()
        {
            var ring = new AudioRingBuffer(streamer.GetFramePtsCounter());
            // With this allocation, each ReadFrame returns a frame of four bytes.
            ring.AllocateBuffers(4, 2);
            ring.Enabled = true;

            ring.Write(new byte[] { 1, 2, 3, 4 }, 4);
            var frame = ring.ReadFrame();
            // Eight more bytes refill the ring. The frame handed out earlier must still hold 1 to
            // 4, so its buffer is not the ring's own storage.
            ring.Write(new byte[] { 5, 6, 7, 8, 9, 10, 11, 12 }, 8);

            Assert.Equal(new byte[] { 1, 2, 3, 4 }, frame.Buffer);
            Assert.Equal(new byte[] { 5, 6, 7, 8 }, ring.ReadFrame().Buffer);
        }

        [Fact]
        public void TheCursorTypeIsReadAndTheProviderStandsASecondDispose()
        {
            var provider = new MouseInfoProvider();
            Assert.Equal(CursorIconType.Arrow, provider.GetCursorIconType());
            provider.Dispose();
            // The second Dispose must not throw.
            provider.Dispose();
        }
    }
}
