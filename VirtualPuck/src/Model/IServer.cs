/*
 * Contract for a server session: connect by address, port and Code, ping, send heartbeats, share
 * or unshare a numbered screen, disconnect in three ways, and raise events for incoming messages
 * and disconnection.
 */
using System;
using VirtualPuck.Application.Data;
using VirtualPuck.Messages;


namespace VirtualPuck.Model
{
    
    public interface IServer
    {
        event Action Disconnected;
        event Action<IVirtualPuckMessage> MessageReceived;
        void Connect(string theAddress, int port, Code code);
        void RequestDisconnect();
        void DisconnectQuietly();
        void Disconnect();
        void Ping();
        void ShareToScreen(int screen);
        void UnshareToScreen(int screen);
        void Heartbeat();
    }
}
