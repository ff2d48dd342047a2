/*
 * Treats a not_connected message as a reason to disconnect: it logs an error and shuts down the
 * server connection, whatever the message contains.
 */
using VirtualPuck.Application;
using VirtualPuck.ViewModel;
using NLog;

namespace VirtualPuck.Messages.Handlers
{
    public class NotConnectedHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IConnectionModule connectionModule;

        public NotConnectedHandler(IConnectionModule connectionModule)
        {
            this.connectionModule = connectionModule;
        }

        public virtual void Handle(NotConnected notConnected)
        {
            logger.Error("Disconnecting due to 'not_connected' message; Server doesn't think we should be connected.");
            connectionModule.ShutdownServerConnection();
        }
    }
}
