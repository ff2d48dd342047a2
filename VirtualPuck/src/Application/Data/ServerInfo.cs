/*
 * Holds one server entry: a name, an identifier and an Enabled flag that starts as true. It offers
 * a display name cut to 40 characters, and two entries are equal by Name and Identifier alone, so
 * Enabled affects neither equality nor the hash.
 */
using System;

namespace VirtualPuck.Application.Data
{
    public class ServerInfo
    {
        public virtual string Name { get; set; }

        public virtual string Identifier { get; set; }

        public Boolean Enabled { get; set;}

        public string TruncatedName
        {
            // Name must not be null here. A 45-character name gives its first 40 characters plus
            // "...", 43 in all. Names of 40 or fewer characters come back unchanged.
            get { return Name.Length > 40 ? Name.Substring(0, 40) + "..." : Name; }
        }

        public ServerInfo()
        {
            Enabled = true;    
        }


        protected bool Equals(ServerInfo other)
        {
            return string.Equals(Name, other.Name) && string.Equals(Identifier, other.Identifier);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // ServerInfo with the same values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ServerInfo) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0)*397) ^ (Identifier != null ? Identifier.GetHashCode() : 0);
            }
        }
    }
}
