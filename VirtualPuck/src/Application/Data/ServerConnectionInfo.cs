/*
 * Identifies a server connection by host, port and Code, with value equality and a matching hash
 * over those three fields. The properties are virtual, so subclasses can override them.
 */
namespace VirtualPuck.Application.Data
{
    public class ServerConnectionInfo
    {
        public virtual string Host { get; set; }
        public virtual int Port { get; set; }
        public virtual Code Code { get; set; }

        protected bool Equals(ServerConnectionInfo other)
        {
            // object.Equals handles a null Code on either side before deferring to Code's own
            // comparison.
            return string.Equals(Host, other.Host) && Port == other.Port && object.Equals(Code, other.Code);
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj)) return false;
            if (object.ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ServerConnectionInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Host != null ? Host.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Port;
                hashCode = (hashCode * 397) ^ (Code != null ? Code.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Code is formatted through its own ToString, e.g. "Host: h, Port: 80, Code: Value:
            // abc".
            return string.Format("Host: {0}, Port: {1}, Code: {2}", Host, Port, Code);
        }
    }
}
