/*
 * Chooses the streaming mode from the features the receiver requested, then starts streaming to
 * the video and mouse ports given in the message.
 */
using System;
using System.Linq;
using NLog;
using VirtualPuck.Application;
using VirtualPuck.Utils;

namespace VirtualPuck.Messages.Handlers
{
    public class StartStreamingHandler
    {
        private readonly ISharingModule sharingModule;

        public StartStreamingHandler(ISharingModule sharingModule)
        {
            this.sharingModule = sharingModule;
        }

        public virtual void Handle(StartStreaming startStreaming)
        {
            var features = startStreaming.requested_features;

            // A message without a feature list is ignored silently, unlike one whose list has no
            // usable entry.
            if (features == null)
            {
                return;
            }

            // combined_av_v1 is checked first, so ["tcp_video","combined_av_v1"] starts
            // StreamingMode.COMBINED_AV_V1.
            if (features.Any(s => s == "combined_av_v1"))
            {
                sharingModule.StartStreamingToPort(startStreaming.port, startStreaming.mouse_port, StreamingMode.COMBINED_AV_V1);
            }
            else if (features.Any(s => s == "tcp_video"))
            {
                sharingModule.StartStreamingToPort(startStreaming.port, startStreaming.mouse_port, StreamingMode.TCP_VIDEO);
            }
            else
            {
                // An empty array, or one holding only unknown names, reaches this throw, which
                // propagates out to the caller.
                throw new InvalidOperationException("StartStreaming message received with no supported features!");
            }
        }
    }
}
