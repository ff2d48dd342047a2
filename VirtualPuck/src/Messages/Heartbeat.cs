/*
 * Models the heartbeat message: a fixed "heartbeat" tag behind a private setter, plus a client id.
 * Equality and hashing use both fields, and ToString prints both.
 */
namespace VirtualPuck.Messages
{
    public class Heartbeat : IVirtualPuckMessage
    {
        public Heartbeat()
        {
            message_type = "heartbeat";
        }

        public string message_type { get; private set; }
        public string client_id { get; set; }

        protected bool Equals(Heartbeat other)
        {
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Heartbeat) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each null field contributes 0, so a heartbeat with no client id hashes to the
                // tag's hash times 397. The unchecked block keeps that multiplication from
                // throwing on overflow.
                return ((message_type != null ? message_type.GetHashCode() : 0)*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return string.Format("message_type: {0}, client_id: {1}", message_type, client_id);
        }
    }
}
