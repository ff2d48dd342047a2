/*
 * Models the "disconnect" message, which carries only a client id and the type tag. Value equality
 * and the hash are built from those two fields, and the public tag setter lets the tag be
 * overwritten after construction.
 */
namespace VirtualPuck.Messages
{
    public class Disconnect : IVirtualPuckMessage
    {
        public Disconnect()
        {
            message_type = "disconnect";
        }

        public string client_id { get; set; }
        public string message_type { get; set; }

        protected bool Equals(Disconnect other)
        {
            return string.Equals(client_id, other.client_id) && string.Equals(message_type, other.message_type);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Disconnect) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null field contributes 0, so two messages without a client id hash alike when
                // their tags match.
                return ((client_id != null ? client_id.GetHashCode() : 0)*397) ^ (message_type != null ? message_type.GetHashCode() : 0);
            }
        }
    }
}
