/*
 * Manages one session with a server over a MessageChannel. Connect opens and starts a connection,
 * hands it to the channel, forwards incoming messages to this object's MessageReceived event and
 * sends a ConnectRequest with the code. The other senders each send one message through the same
 * channel, and the channel throws when no connection is set. DisconnectQuietly stops the
 * connection and empties the channel, and Disconnect also raises Disconnected.
 */
using System;
using System.Dynamic;
using NLog;
using Newtonsoft.Json;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Messages;
using VirtualPuck.Model;
namespace VirtualPuck.Server {
    public class Server : IServer {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ServerConnectionFactory serverConnectionFactory;
        private readonly MessageChannel messageChannel;
        private readonly IConfigRef config;

        public Server(
            ServerConnectionFactory serverConnectionFactory, 
            MessageChannel messageChannel,
            IConfigRef config
        ) {
            this.serverConnectionFactory = serverConnectionFactory;
            this.messageChannel = messageChannel;
            this.config = config;
        }

        /// <summary>
        /// Read from config at each use, so every outgoing message carries the current client id.
        /// </summary>
        private string ClientId {
            get { return config.Config.ClientId; }
        }

        public virtual void Connect(string theAddress, int port, Code code) {
            try {
                Logger.Info("Connecting to {0}", theAddress);
                var conn = serverConnectionFactory.OpenConnection(theAddress, port);
                // The connection is started before the channel takes it, so the string callback is
                // registered on a connection that is already running.
                conn.Start();

                messageChannel.ServerConnection = conn;
                // This handler is added on every Connect. DisconnectQuietly clearing the channel's
                // receivers is what stops a reconnect from forwarding each message once per
                // earlier connection.
                messageChannel.MessageReceived += msg => {
                    if (MessageReceived != null) {
                        MessageReceived.Invoke(msg);
                    }
                };

                var msgClientHello = new ConnectRequest() {
                    client_id = ClientId,
                    code = code.Value
                };
                // The subscription is made before this send, so the reply to the hello reaches
                // MessageReceived subscribers.
                messageChannel.SendMessage(msgClientHello);
            } catch (Exception e) {
                Logger.ErrorException("Failed to connect", e);
            }
        }

        /// <summary>
        /// Only asks the server to disconnect. The local connection stays in place until
        /// DisconnectQuietly or Disconnect runs.
        /// </summary>
        public virtual void RequestDisconnect() {
            var msgDisconnect = new Disconnect {
                client_id = ClientId
            };
            messageChannel.SendMessage(msgDisconnect);
        }

        public virtual void DisconnectQuietly() {
            // A second call returns here without touching anything.
            if (!messageChannel.HasServerConnection) {
                Logger.Debug("Already disconnected; doing nothing");
                return;
            }

            try {
                Logger.Debug("Disconnecting...");
                messageChannel.ServerConnection.Stop();
            } catch (Exception e) {
                Logger.ErrorException("Failure during server disconnect (going to ignore error)", e);
            }
            
            // The channel is cleared even when Stop threw, so the method ends with no connection
            // and no receivers.
            messageChannel.ServerConnection = null;
            messageChannel.ClearMessageRecievers();
        }

        /// <summary>
        /// Disconnected fires even when there was no connection to close.
        /// </summary>
        public virtual void Disconnect() {
            DisconnectQuietly();
            if (Disconnected != null) {
                Disconnected.Invoke();
            }
        }

        /// <summary>
        /// Ping, share, unshare and heartbeat throw ApplicationException from the channel if they
        /// are called while disconnected.
        /// </summary>
        public virtual void Ping() {
            Logger.Debug("Pinging server");
            var msgPing = new PingRequest {
                client_id = ClientId
            };
            messageChannel.SendMessage(msgPing);
        }

        public virtual void ShareToScreen(int screen) {
            Logger.Debug("Share to screen {0}", screen);
            var req = new ShareRequest {
                screen = screen,
                client_id = ClientId
            };
            messageChannel.SendMessage(req);
        }

        public virtual void UnshareToScreen(int screen) {
            Logger.Debug("Unshare to screen {0}", screen);
            var req = new UnshareRequest {
                screen = screen,
                client_id = ClientId
            };
            messageChannel.SendMessage(req);
        }

        public virtual void Heartbeat() {
            Logger.Debug("Sending heartbeat");
            var req = new Heartbeat {
                client_id = ClientId
            };
            messageChannel.SendMessage(req);
        }

        public virtual event Action Disconnected;
        public virtual event Action<IVirtualPuckMessage> MessageReceived;
    }
}
