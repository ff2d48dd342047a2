/*
 * Server instruction to begin streaming. It carries a port, a separate mouse_port and a
 * requested_features list, and MessageParser creates it for "start_streaming".
 */
namespace VirtualPuck.Messages {
    public class StartStreaming : IVirtualPuckMessage {
        public StartStreaming() {
            message_type = "start_streaming";
        }

        public string message_type { get; set; }
        public string client_id { get; set; }
        public int port { get; set; }
        public int mouse_port { get; set; }

        /// <summary>
        /// Stays null when the JSON has no requested_features field, because nothing here assigns a
        /// default.
        /// </summary>
        public string[] requested_features { get; set; }

        protected bool Equals(StartStreaming other) {
            // Value equality covers both ports but not requested_features. The hash likewise mixes
            // in port first, then mouse_port.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && port == other.port && mouse_port == other.mouse_port;
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((StartStreaming) obj);
        }

        public override int GetHashCode() {
            unchecked {
                var hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ port;
                hashCode = (hashCode*397) ^ mouse_port;
                return hashCode;
            }
        }
    }
}
