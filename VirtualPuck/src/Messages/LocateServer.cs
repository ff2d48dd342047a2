/*
 * Request message that asks the registry to look up a server for a code. message_type is fixed to
 * "locate_server" and only the class itself can change it, while the sender sets client_id and
 * code. Two instances are equal when all three strings match, with null equal to null.
 */
namespace VirtualPuck.Messages {
    public class LocateServer : IVirtualPuckMessage {
        public string message_type { get; private set; }
        public string client_id { get; set; }
        public string code { get; set; }

        public LocateServer() {
            message_type = "locate_server";
        }
        protected bool Equals(LocateServer other) {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id) && string.Equals(code, other.code);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((LocateServer) obj);
        }

        public override int GetHashCode() {
            unchecked {
                // The hash folds each string in turn, with a null string counting as 0. unchecked
                // lets the multiply by 397 wrap instead of throwing, even in a checked build.
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (code != null ? code.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
