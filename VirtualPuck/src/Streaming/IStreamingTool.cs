/*
 * Contract to stream to an endpoint with a given StreamingConfig, or to make sure no streaming is
 * running.
 */
namespace VirtualPuck.Streaming
{
    public interface IStreamingTool
    {
        void EnsureStreaming(string endpoint, StreamingConfig streamingConfig);
        void EnsureNotStreaming();
    }
}
