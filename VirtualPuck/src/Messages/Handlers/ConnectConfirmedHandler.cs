/*
 * Turns audio on or off from a confirm_connection message, depending on whether its features
 * include combined_av_v1.
 */
using System.Linq;
using VirtualPuck.Application;

namespace VirtualPuck.Messages.Handlers
{
    public class ConnectConfirmedHandler
    {
        private readonly IConnectionModule connectionModule;

        public ConnectConfirmedHandler(IConnectionModule connectionModule)
        {
            this.connectionModule = connectionModule;
        }

        public virtual void Handle(ConfirmConnection confirmConnection)
        {
            var features = confirmConnection.available_features;
            // A null feature list leaves the audio setting unchanged, while an empty list turns
            // audio off.
            if(features != null)
            {
                if (features.Any(s => s == "combined_av_v1")) 
                {
                    connectionModule.UpdateAudioEnabled(true);
                }
                else
                {
                    connectionModule.UpdateAudioEnabled(false);
                }
            }
        }
    }
}
