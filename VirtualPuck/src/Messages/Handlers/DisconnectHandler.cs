/*
 * Reacts to a disconnect ordered by the server by logging it at debug level and shutting down the
 * server connection.
 */
using NLog;
using VirtualPuck.Application;

namespace VirtualPuck.Messages.Handlers
{
    public class DisconnectHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IConnectionModule connectionModule;

        public DisconnectHandler(IConnectionModule connectionModule)
        {
            this.connectionModule = connectionModule;
        }

        /// <summary>
        /// The message's fields are not read; any Disconnect received triggers the shutdown.
        /// </summary>
        public virtual void Handle(Disconnect disconnect)
        {
            logger.Debug("Disconnecting due to order from server");
            connectionModule.ShutdownServerConnection();
        }
    }
}
