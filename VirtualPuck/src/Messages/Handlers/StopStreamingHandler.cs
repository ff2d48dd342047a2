/*
 * Stops the sharing module's stream when a stop-streaming message arrives, logging at debug level
 * first; the message's contents are not read.
 */
using NLog;
using VirtualPuck.Application;

namespace VirtualPuck.Messages.Handlers
{
    public class StopStreamingHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly ISharingModule sharingModule;

        public StopStreamingHandler(ISharingModule sharingModule)
        {
            this.sharingModule = sharingModule;
        }

        public virtual void Handle(StopStreaming msg)
        {
            logger.Debug("Received StopStreaming message from receiver");
            sharingModule.StopStreaming();
        }
    }
}
