/*
 * Ping message with a fixed "ping_request" type and the sender's client_id. Two instances are
 * equal when both strings match, with null equal to null.
 */
namespace VirtualPuck.Messages
{
    public class PingRequest : IVirtualPuckMessage
    {
        public PingRequest()
        {
            message_type = "ping_request";   
        }

        public string client_id { get; set; }
        public string message_type { get; set; }

        protected bool Equals(PingRequest other)
        {
            return string.Equals(client_id, other.client_id) && string.Equals(message_type, other.message_type);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PingRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two strings as (hash(client_id) * 397) XOR hash(message_type), with
                // a null string contributing 0. unchecked lets the product wrap.
                return ((client_id != null ? client_id.GetHashCode() : 0)*397) ^ (message_type != null ? message_type.GetHashCode() : 0);
            }
        }
    }
}
