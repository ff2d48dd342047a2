/*
 * Passes the count from a max_client_count_exceeded message to
 * IConnectionModule.UserLimitExceeded; it reads no other field and logs nothing.
 */
using VirtualPuck.Application;
using VirtualPuck.ViewModel;
using NLog;

namespace VirtualPuck.Messages.Handlers
{
    public class MaxClientCountExceededHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IConnectionModule connectionModule;
        
        public MaxClientCountExceededHandler(IConnectionModule connectionModule)
        {
            this.connectionModule = connectionModule;
        }

        public virtual void Handle(MaxClientCountExceeded message)
        {
            connectionModule.UserLimitExceeded(message.count);
        }
    }
}
