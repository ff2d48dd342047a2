/*
 * Builds the client's connect request. It advertises the streaming features the client supports
 * and the current culture's language tag, alongside a client id and code set by the caller.
 * Equality and hashing look only at message type, client id and code, so requests built under
 * different cultures still compare equal.
 */
using System.Globalization;

namespace VirtualPuck.Messages
{
    public class ConnectRequest : IVirtualPuckMessage
    {
        public ConnectRequest()
        {
            message_type = "connect_request";
            // A fixed list behind a private setter; the two names are the same feature strings
            // StartStreamingHandler looks for in requested_features.
            available_features = new[] { "tcp_video", "combined_av_v1" };
            // Read once at construction, so a later culture change does not alter an existing
            // request.
            language = CultureInfo.CurrentCulture.IetfLanguageTag;
        }

        public string message_type { get; private set; }

        public string[] available_features { get; private set; }

        public string language { get; private set; }

        public string client_id { get; set; }
        public string code { get; set; }

        protected bool Equals(ConnectRequest other)
        {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && string.Equals(code, other.code);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ConnectRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (code != null ? code.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
