/*
 * Logs a server notice's text at debug level and passes the same text to the connection module's
 * ServerNotificationReceived. A null notice is passed on unchanged.
 */
using VirtualPuck.Application;
using VirtualPuck.ViewModel;
using NLog;

namespace VirtualPuck.Messages.Handlers
{
    public class ServerNotificationHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IConnectionModule connectionModule;
        
        public ServerNotificationHandler(IConnectionModule module)
        {
            connectionModule = module;
        }

        public virtual void Handle(ServerNotification notification)
        {
            logger.Debug("Got server notice: " + notification.server_notice);
            connectionModule.ServerNotificationReceived(notification.server_notice);
        }
    }
}
