/*
 * Registry contract: resolve a Code to connection info, list the known servers, and ask a server,
 * by id, to display its code.
 */
using System.Collections.Generic;
using VirtualPuck.Application.Data;


namespace VirtualPuck.Registry
{
    public interface IRegistry
    {
        ServerConnectionInfo RetrieveServerConnectionInfo(Code code);
        List<ServerInfo> RetrieveServerList();
        void DisplayCodeForServer(string serverId);
    }
}
