/*
 * On each heartbeat from the server, notifies the server object first and then has the connection
 * module record the heartbeat.
 */
using VirtualPuck.Application;
using VirtualPuck.Model;

namespace VirtualPuck.Messages.Handlers
{
    public class HeartbeatHandler
    {
        private readonly IServer server;
        private readonly IConnectionModule connectionModule;

        public HeartbeatHandler(IServer server, IConnectionModule connectionModule)
        {
            this.server = server;
            this.connectionModule = connectionModule;
        }

        public virtual void Handle(Heartbeat heartbeat)
        {
            server.Heartbeat();
            connectionModule.TrackServerHeartbeat();
        }
    }
}
