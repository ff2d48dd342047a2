/*
 * Streaming tool that only prints each call, with the endpoint and stream size, to the console. It
 * starts and stops no stream.
 */
using System;

namespace VirtualPuck.Streaming
{
    public class StubbedStreamingTool : IStreamingTool
    {
        public void EnsureStreaming(string endpoint, StreamingConfig streamingConfig) {
            Console.WriteLine("StubbedStreamingTool: EnsureStreaming({0},{1},{2})", 
                endpoint, streamingConfig.streamWidth, streamingConfig.streamHeight);
        }

        public void EnsureNotStreaming() {
            Console.WriteLine("StubbedStreamingTool: EnsureNotStreaming()");
        }
    }
}
