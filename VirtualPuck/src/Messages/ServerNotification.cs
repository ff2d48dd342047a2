/*
 * Carries a server notice's text along with the message type and client id;
 * ServerNotificationHandler logs the text and passes it on. Equality and hashing cover all three
 * fields.
 */
using System;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace VirtualPuck.Messages
{
    public class ServerNotification: IVirtualPuckMessage
    {
        public ServerNotification()
        {
            message_type = "server_notice";
        }

        public string server_notice { get; set; }
        /// <summary>
        /// Unlike the other messages here, the type has a public setter, so it can be changed after
        /// construction, and a change affects equality.
        /// </summary>
        public string message_type { get; set; }
        public string client_id { get; set; }

        public override string ToString()
        {
            return string.Format("server_notice: {0}, message_type: {1}, client_id: {2}", server_notice, message_type, client_id);
        }

        protected bool Equals(ServerNotification other)
        {
            return string.Equals(server_notice, other.server_notice) && string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ServerNotification) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the fields in a different order than Equals, but it covers the same
                // three, which keeps the two consistent.
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (server_notice != null ? server_notice.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
