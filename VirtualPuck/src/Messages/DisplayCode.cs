/*
 * Carries a display_code message with a client id and a server id. Equality covers the type and
 * both ids, and ToString lists all three fields.
 */
using GalaSoft.MvvmLight.Messaging;
using VirtualPuck.Config;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Messages
{
    public class DisplayCode : IVirtualPuckMessage
    {
        public string message_type { get; private set; }
        public string client_id { get; set; }
        public string server_id { get; set; }

        public DisplayCode()
        {
            message_type = "display_code";
        }

        protected bool Equals(DisplayCode other)
        {
            // Uses string.Equals, so two null ids count as equal.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && string.Equals(server_id, other.server_id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DisplayCode) obj);
        }

        public override int GetHashCode()
        {
            // Multiply-and-xor combination over the three fields Equals compares, with null
            // counted as 0; unchecked keeps overflow wrapping even in a checked build.
            unchecked
            {
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (server_id != null ? server_id.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            return string.Format("message_type: {0}, client_id: {1}, server_id: {2}", message_type, client_id, server_id);
        }
    }
}
