/*
 * Carries a max_client_count_exceeded message: a client id plus a count, which
 * MaxClientCountExceededHandler passes to the connection module. Equality, hashing and ToString
 * cover the type, the id and the count.
 */
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace VirtualPuck.Messages
{
    public class MaxClientCountExceeded : IVirtualPuckMessage
    {
        public string message_type { get; private set; }
        public string client_id { get; set; }
        public int count { get; set; }

        public MaxClientCountExceeded()
        {
            message_type = "max_client_count_exceeded";
        }

        public override string ToString()
        {
            return string.Format("message_type: {0}, client_id: {1}, count: {2}", message_type, client_id, count);
        }

        protected bool Equals(MaxClientCountExceeded other)
        {
            // The count is compared as a plain int, so messages that differ only in count are
            // unequal.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && count == other.count;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MaxClientCountExceeded) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                // The count is xored in directly; when both strings are null the hash equals the
                // count.
                hashCode = (hashCode*397) ^ count;
                return hashCode;
            }
        }
    }
}
