/*
 * Carries a not_connected message with a client id, on which NotConnectedHandler disconnects.
 * Equality and hashing cover the type and the id, and ToString lists both.
 */
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using VirtualPuck.Application;

namespace VirtualPuck.Messages
{
    public class NotConnected : IVirtualPuckMessage
    {
        public string message_type { get; private set; }
        public string client_id { get; set; }

        public NotConnected()
        {
            message_type = "not_connected";
        }

        protected bool Equals(NotConnected other)
        {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so only another NotConnected can be equal.
            if (obj.GetType() != GetType()) return false;
            return Equals((NotConnected) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null strings count as 0, so two messages with null ids hash alike and also
                // compare equal.
                return ((message_type != null ? message_type.GetHashCode() : 0)*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return string.Format("message_type: {0}, client_id: {1}", message_type, client_id);
        }
    }
}
