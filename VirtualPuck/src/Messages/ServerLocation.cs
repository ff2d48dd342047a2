/*
 * Registry reply that names the host and port of the server for a code. Registry turns it into
 * connection info. Equality and hashing cover all five fields, and the int port is compared
 * directly.
 */
namespace VirtualPuck.Messages {
    public class ServerLocation : IVirtualPuckMessage {
        /// <summary>
        /// Because the setter is private, Json.NET by default does not write this property. It
        /// keeps "server_location" from the constructor rather than reading it from the incoming
        /// JSON.
        /// </summary>
        public string message_type { get; private set; }
        public string client_id { get; set; }
        public string host { get; set; }
        public int port { get; set; }
        public string code { get; set; }

        public ServerLocation() {
            message_type = "server_location";
        }

        protected bool Equals(ServerLocation other) {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && string.Equals(host, other.host) && port == other.port && string.Equals(code, other.code);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ServerLocation) obj);
        }

        public override int GetHashCode() {
            unchecked {
                var hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (host != null ? host.GetHashCode() : 0);
                // The int port is XORed in as it is, so port 0 leaves only the multiply by 397 at
                // this step.
                hashCode = (hashCode*397) ^ port;
                hashCode = (hashCode*397) ^ (code != null ? code.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
