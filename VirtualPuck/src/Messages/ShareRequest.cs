/*
 * Request to share to a numbered screen. It is sent with the client_id and a list of the features
 * the client offers.
 */
namespace VirtualPuck.Messages
{
    public class ShareRequest : IVirtualPuckMessage
    {
        public ShareRequest()
        {
            message_type = "share_request";
            // Each new request advertises the two features "tcp_video" and "combined_av_v1". A
            // caller can replace the array through the public setter.
            available_features = new []{"tcp_video", "combined_av_v1"};
        }

        public string message_type { get; set; }
        public string client_id { get; set; }
        public int screen { get; set; }

        public string[] available_features { get; set; }

        protected bool Equals(ShareRequest other)
        {
            // Equality and the hash below ignore available_features, so two requests that differ
            // only in their feature lists compare equal.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && screen == other.screen;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ShareRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ screen;
                return hashCode;
            }
        }
    }
}
