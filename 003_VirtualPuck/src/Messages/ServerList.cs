using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.Messages
{
    /// <summary>
    /// server_list reply; each server is a string-to-string dictionary.
    /// </summary>
    public class ServerList : IVirtualPuckMessage
    {
        public virtual string message_type { get; private set; }
        public virtual string client_id { get; set; }
        public virtual Dictionary<string, string>[] servers { get; set; }

        public ServerList()
        {
            message_type = "server_list";
        }

        protected bool Equals(ServerList other)
        {
            // SequenceEqual throws when servers is null, and compares dictionaries by reference,
            // not by their contents.
            return string.Equals(message_type, other.message_type) && string.Equals(client_id, other.client_id)
                   && servers.SequenceEqual(other.servers);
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
                // The array's reference hash is used, so equal contents in different arrays may
                // hash differently.
                hashCode = (hashCode*397) ^ (servers != null ? servers.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // An array formats as its type name, so the entries themselves are not shown.
            return string.Format("message_type: {0}, client_id: {1}, servers: {2}", message_type, client_id, servers);
        }
    }
}
