/*
 * Carries a server_list message: a client id and an array of servers, each one a dictionary of
 * string fields. Equality compares the arrays position by position and each dictionary by its
 * entries. Hashing uses only the array's length, so it agrees with that equality.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Messages
{
    public class ServerList : IVirtualPuckMessage
    {
        public virtual string message_type { get; private set; }
        public virtual string client_id { get; set; }
        public virtual Dictionary<string, string>[] servers { get; set; }

        public ServerList()
        {
            message_type = "server_list";
        }

        /// <summary>
        /// Order matters: the same servers in a different order are unequal. At each position,
        /// equal counts together with an empty Except mean the two dictionaries hold the same
        /// key/value pairs, since keys are unique.
        /// </summary>
        protected bool Equals(ServerList other)
        {
            // Both null counts as equal; the dictionaries compare by their entries.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id)
                   && (servers == other.servers || (servers != null && other.servers != null && servers.Length == other.servers.Length
                       && servers.Zip(other.servers, (a, b) => a.Count == b.Count && !a.Except(b).Any()).All(same => same)));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ServerList) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (message_type != null ? message_type.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (client_id != null ? client_id.GetHashCode() : 0);
                // Only the number of servers is hashed, so equal contents hash alike.
                hashCode = (hashCode*397) ^ (servers != null ? servers.Length : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // The servers array is formatted by its default ToString, so its type name appears
            // instead of its entries.
            return string.Format("message_type: {0}, client_id: {1}, servers: {2}", message_type, client_id, servers);
        }
    }
}
