/*
 * Handles an invalid_code message by logging an error and shutting down the server connection; it
 * reads none of the message's fields, so every InvalidCode causes the shutdown.
 */
using VirtualPuck.Application;
using VirtualPuck.ViewModel;
using NLog;

namespace VirtualPuck.Messages.Handlers
{
    public class InvalidCodeHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IConnectionModule connectionModule;

        public InvalidCodeHandler(IConnectionModule connectionModule)
        {
            this.connectionModule = connectionModule;
        }

        public virtual void Handle(InvalidCode invalidCode)
        {
            logger.Error("Disconnecting due to 'invalid_code' message; This is unexpected, and probably means the Server is annoyed with us for being connected.");
            connectionModule.ShutdownServerConnection();
        }
    }
}
