/*
 * Models the "invalid_code" message, which carries a client id and the rejected code behind a tag
 * whose setter is private. Equality, hashing and ToString all use the same three fields, so two
 * instances with equal tag, id and code compare equal and hash alike.
 */
namespace VirtualPuck.Messages
{
    public class InvalidCode : IVirtualPuckMessage
    {
        public InvalidCode()
        {
            message_type = "invalid_code";
        }

        public string message_type { get; private set; }
        public string client_id { get; set; }
        public string code { get; set; }

        protected bool Equals(InvalidCode other)
        {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && string.Equals(code, other.code);
        }

        public override string ToString()
        {
            return string.Format("message_type: {0}, client_id: {1}, code: {2}", message_type, client_id, code);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((InvalidCode) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                // The fields fold as ((tag*397)^id)*397^code, so swapping the id and code values
                // generally gives a different hash.
                hashCode = (hashCode*397) ^ (code != null ? code.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
