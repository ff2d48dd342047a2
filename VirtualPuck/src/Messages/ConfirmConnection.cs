/*
 * Carries a confirm_connection message: a message type fixed in the constructor, a client id and
 * the list of offered features. Equality covers all three, so two messages can be compared by
 * content.
 */
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Messages
{
    public class ConfirmConnection : IVirtualPuckMessage
    {
        public ConfirmConnection()
        {
            message_type = "confirm_connection";
            // Default feature list, which the public setter can replace; ConnectConfirmedHandler
            // turns audio on only when combined_av_v1 is in the list.
            available_features = new [] {"tcp_video", "combined_av_v1"};
        }

        public string message_type { get; private set; }
        public string[] available_features { get; set; }
        public string client_id { get; set; }

        protected bool Equals(ConfirmConnection other)
        {
            // The feature arrays compare by content. Both null counts as equal.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id)
                   && (available_features == other.available_features || (available_features != null && other.available_features != null && available_features.SequenceEqual(other.available_features)));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so an instance of a subclass never equals a
            // ConfirmConnection.
            if (obj.GetType() != GetType()) return false;
            return Equals((ConfirmConnection) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                // Hashes the feature array's length instead of its reference, so arrays that are
                // equal by content hash alike, as Equals requires; two separate two-element arrays
                // both contribute 2.
                hashCode = (hashCode*397) ^ (available_features != null ? available_features.Length : 0);
                return hashCode;
            }
        }
    }
}
