/*
 * Server instruction to stop streaming, identified only by message type and client_id. It holds no
 * port or screen, so equality compares just those two strings.
 */
namespace VirtualPuck.Messages {
    public class StopStreaming : IVirtualPuckMessage {
        public StopStreaming() {
            message_type = "stop_streaming";
        }

        public string message_type { get; set; }
        public string client_id { get; set; }

        protected bool Equals(StopStreaming other) {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((StopStreaming) obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Uses the same two-string hash shape as the ping request: the first hash times
                // 397, XOR the second, with nulls as 0.
                return ((message_type != null ? message_type.GetHashCode() : 0)*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
            }
        }
    }
}
