/*
 * Applies a received client status to application state. The screen layout goes to the sharing
 * module, then the code and server name go to the connection module before it is told that a
 * status arrived.
 */
using VirtualPuck.Application;
using VirtualPuck.Application.Data;

namespace VirtualPuck.Messages.Handlers
{
    public class ClientStatusHandler
    {
        private readonly ISharingModule sharingModule;
        private readonly IConnectionModule connectionModule;

        public ClientStatusHandler(ISharingModule sharingModule, IConnectionModule connectionModule)
        {
            this.sharingModule = sharingModule;
            this.connectionModule = connectionModule;
        }

        public virtual void Handle(ClientStatus clientStatus)
        {
            sharingModule.UpdateScreenStatus(
                clientStatus.number_of_screens,
                clientStatus.screen_offset,
                clientStatus.sharing_to_screens);

            connectionModule.UpdateCode(new Code { Value = clientStatus.code });
            connectionModule.UpdateConnectedServerName(clientStatus.server_name);
            // Called last, so by the time the connection module learns of the status, its code and
            // server name are already updated.
            connectionModule.ClientStatusReceived();
        }
    }
}
