/*
 * Reply to a ping that carries the client_id and a time_string exactly as received. MessageParser
 * builds it for "ping_response". Because the setters are public, the JSON values replace the
 * constructor's default during deserialization. Equality covers all three strings.
 */
namespace VirtualPuck.Messages
{
    public class PingResponse : IVirtualPuckMessage
    {
        public PingResponse()
        {
            message_type = "ping_response";   
        }

        public string message_type { get; set; }
        public string client_id { get; set; }
        public string time_string { get; set; }

        protected bool Equals(PingResponse other)
        {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && string.Equals(time_string, other.time_string);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PingResponse) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Fields are folded in declaration order, and each step multiplies the running
                // hash by 397 before the XOR, so the position of a value among the fields affects
                // the result.
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (time_string != null ? time_string.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
