/*
 * Request to stop sharing to one screen. It is the counterpart of the share request but has no
 * feature list, and equality and hashing cover type, client_id and screen.
 */
namespace VirtualPuck.Messages {
    public class UnshareRequest : IVirtualPuckMessage {
        public UnshareRequest() {
            message_type = "unshare_request";
        }

        public string message_type { get; set; }
        public string client_id { get; set; }
        /// <summary>
        /// Screen is an int, so a request created without setting it targets screen 0.
        /// </summary>
        public int screen { get; set; }

        protected bool Equals(UnshareRequest other) {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && screen == other.screen;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((UnshareRequest) obj);
        }

        public override int GetHashCode() {
            unchecked {
                var hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ screen;
                return hashCode;
            }
        }
    }
}
