/*
 * Carries the screen layout and session details that a client status message reports. It is tagged
 * "client_status" so the router dispatches it to its handler. Value equality covers the screen
 * counts, the target-screen array by content, and the code, message type and client id.
 * server_name takes part in neither equality nor the string form.
 */
using System.Linq;

namespace VirtualPuck.Messages
{
    public class ClientStatus : IVirtualPuckMessage
    {
        public ClientStatus()
        {
            // The setter stays public, so the tag can be replaced after construction, and the
            // router would then send the message to a different handler.
            message_type = "client_status";
        }

        public int number_of_screens { get; set; }
        public int screen_offset { get; set; }
        /// <summary>
        /// May be null. ToString then prints an empty slot, and Equals treats two nulls as equal
        /// but null and an empty array as different.
        /// </summary>
        public int[] sharing_to_screens { get; set; }

        public string code { get; set; }
        public string message_type { get; set; }
        public string client_id { get; set; }
        public string server_name { get; set; }

        public override string ToString()
        {
            return string.Format("number_of_screens: {0}, screen_offset: {1}, sharing_to_screens: {2}, code: {3}, message_type: {4}, client_id: {5}", number_of_screens, screen_offset, sharing_to_screens == null ? null : string.Join(",", sharing_to_screens), code, message_type, client_id);
        }

        protected bool Equals(ClientStatus other)
        {
            // Arrays match by element order and value, so [1,2] held in two separate arrays
            // compares equal while [2,1] does not.
            return number_of_screens == other.number_of_screens && screen_offset == other.screen_offset && (sharing_to_screens == other.sharing_to_screens || (sharing_to_screens != null && other.sharing_to_screens != null && sharing_to_screens.SequenceEqual(other.sharing_to_screens))) && string.Equals(code, other.code) && string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ClientStatus) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = number_of_screens;
                // Only the array's length is hashed, as equality goes by content. screen_offset and
                // server_name are not hashed.
                hashCode = (hashCode*397) ^ (sharing_to_screens != null ? sharing_to_screens.Length : 0);
                hashCode = (hashCode*397) ^ (code != null ? code.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
