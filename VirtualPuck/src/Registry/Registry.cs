/*
 * Client for the registry service. Each call reads the config, builds a request message, posts it
 * to the registry's address and resource path, and checks the type of the reply. Config is read
 * through configRef on every call rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using StringUtils;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Messages;

namespace VirtualPuck.Registry
{
    public class Registry : IRegistry {
        private readonly IConfigRef configRef;
        private readonly MessageRestClient messageRestClient;

        public Registry(IConfigRef config, MessageRestClient messageRestClient)
        {
            this.configRef = config;
            this.messageRestClient = messageRestClient;
        }

        public virtual ServerConnectionInfo RetrieveServerConnectionInfo(Code code) {

            ConfigStruct c = configRef.Config;
            var msg = new LocateServer {
                client_id = c.ClientId,
                code = code.Value
            };
            IVirtualPuckMessage response = messageRestClient.SendMessage(
                    "http://{0}:{1}".Fuse(c.VPRegistryHost, c.VPRegistryPort), 
                    c.VPRegistryResourcePath,
                    msg);
            var s = response as ServerLocation;
            if (s != null) {
                // The returned code comes from the reply, not from the argument.
                return new ServerConnectionInfo {
                    Code = new Code {
                        Value = s.code
                    },
                    Host = s.host,
                    Port = s.port
                };
            }
            // Any reply other than ServerLocation becomes InvalidCodeException carrying the code
            // that was requested. This includes an invalid_code message and null for an unknown
            // type.
            throw new InvalidCodeException(code.Value);
        }

        public virtual List<ServerInfo> RetrieveServerList() {
            ConfigStruct c = configRef.Config;
            var msg = new ListServers {
                client_id = c.ClientId
            };
            IVirtualPuckMessage response = messageRestClient.SendMessage(
                "http://{0}:{1}".Fuse(c.VPRegistryHost, c.VPRegistryPort), 
                c.VPRegistryResourcePath,
                msg);
            var s = response as ServerList;
            if (s != null) {
                // Each entry's "name" and "id" values become the Name and Identifier of a
                // ServerInfo.
                return s.servers.Select(s1 => new ServerInfo {
                    Name = s1["name"],
                    Identifier = s1["id"]
                }).ToList();
            }
            // Any other reply type, for example max_client_count_exceeded, is reported as a
            // communication failure.
            throw new RegistryCommunicationException("Unable to get server list. response={0}".Fuse(response));
        }

        public virtual void DisplayCodeForServer(string serverId) {
            ConfigStruct c = configRef.Config;
            var msg = new DisplayCode {
                client_id = c.ClientId,
                server_id = serverId
            };
            // The reply is parsed but not inspected, so only transport or parse errors reach the
            // caller.
            messageRestClient.SendMessage(
                    "http://{0}:{1}".Fuse(c.VPRegistryHost, c.VPRegistryPort), 
                    c.VPRegistryResourcePath,
                    msg);
        }
    }
}
