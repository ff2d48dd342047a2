/*
 * Links one server connection to typed messages. Strings arriving on the connection are parsed and
 * raised through MessageReceived, and outgoing messages are serialized to JSON and sent as
 * strings. The connection is swapped in and out through the ServerConnection property, and sending
 * requires one to be set.
 */
using System;
using Newtonsoft.Json;
using VirtualPuck.Messages;
namespace VirtualPuck.Model {
    public class MessageChannel {
        private readonly MessageParser messageParser;
        private IServerConnection serverConnection;

        public virtual event Action<IVirtualPuckMessage> MessageReceived;

        public MessageChannel(MessageParser messageParser) {
            this.messageParser = messageParser;
        }

        public virtual IServerConnection ServerConnection {
            get {
                if (serverConnection != null) {
                    return serverConnection;
                }
                // Sending with no connection set ends here. This is why the disconnect path in
                // Server checks HasServerConnection first.
                throw new ApplicationException("MessageChannel cannot send messages without a ServerConnection!");
            }
            set {
                serverConnection = value;
                // Only a non-null connection is given the StringReceived callback.
                if (serverConnection != null) {
                    serverConnection.OnString(StringReceived);
                }
            }
        }

        public virtual bool HasServerConnection {
            get { return serverConnection != null; }
        }

        private void StringReceived(string str) {
            // With no subscribers, the string is not parsed at all. With subscribers, they can
            // receive null when the parser does not know the message type.
            if (MessageReceived != null) {
                MessageReceived.Invoke(messageParser.ParseJson(str));
            }
        }

        public virtual void SendMessage(IVirtualPuckMessage message) {

            this.ServerConnection.SendString(JsonConvert.SerializeObject(message));
        }

        /// <summary>
        /// Drops every subscriber at once, including handlers that other objects added.
        /// </summary>
        public virtual void ClearMessageRecievers() {
            MessageReceived = null;
        }
    }
}
