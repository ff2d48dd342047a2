/*
 * Describes one local display by width, height and a WPF work-area Rect. Equality covers all three
 * fields, and the hash is built from the same fields, so equal instances hash alike. double.Equals
 * treats NaN as equal to NaN.
 */
using System;
using System.Windows;

namespace VirtualPuck.Application.Data {
    public class LocalScreenInfo {
        public double Width { get; set; }
        public double Height { get; set; }
        public Rect WorkArea { get; set; }

        protected bool Equals(LocalScreenInfo other) {
            return Width.Equals(other.Width) && Height.Equals(other.Height) && WorkArea.Equals(other.WorkArea);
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
            return Equals((LocalScreenInfo)obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Multiplying by 397 and XOR-ing mixes the three field hashes; unchecked lets the
                // multiplication wrap on overflow instead of throwing.
                var hashCode = Width.GetHashCode();
                hashCode = (hashCode * 397) ^ Height.GetHashCode();
                hashCode = (hashCode * 397) ^ (WorkArea.GetHashCode());
                return hashCode;
            }
        }

        public override string ToString() {
            return string.Format("Width: {0}, Height: {1}, WorkArea: {2}", Width, Height, WorkArea);
        }
    }
}
