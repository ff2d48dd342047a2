/*
 * Wraps a single string Value compared ordinally. Two Codes are equal only when they have exactly
 * the same runtime type and equal Values. A null Value hashes to 0, so equal null-valued Codes
 * share a hash.
 */
using System;

namespace VirtualPuck.Application.Data {
    public class Code {
        public string Value { get; set; }

        protected bool Equals(Code other) {
            return string.Equals(Value, other.Value);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            if (obj.GetType() != GetType()) {
                return false;
            }
            return Equals((Code)obj);
        }

        public override int GetHashCode() {
            return Value == null ? 0 : Value.GetHashCode();
        }

        public override string ToString() {
            return string.Format("Value: {0}", Value);
        }
    }
}
