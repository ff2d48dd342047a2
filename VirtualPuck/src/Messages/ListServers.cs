/*
 * Carries a list_servers request that holds only the sender's client id. Equality covers the
 * message type and that id.
 */
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace VirtualPuck.Messages
{
    public class ListServers : IVirtualPuckMessage
    {
        public string message_type { get; private set; }
        public string client_id { get; set; }

        public ListServers()
        {
            message_type = "list_servers";
        }

        protected bool Equals(ListServers other)
        {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id);
        }

        public override bool Equals(object obj)
        {
            // The usual null, same-reference and exact-type checks come before the field
            // comparison.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ListServers) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two fields that Equals compares, with a null string counted as 0.
                return ((message_type != null ? message_type.GetHashCode() : 0)*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
            }
        }
    }
}
