/*
 * Fits a screen size within 1920x1080 while keeping its aspect ratio, then rounds each side down
 * to an even number. A size already below both limits is only made even.
 */
using VirtualPuck.Application.Data;

namespace VirtualPuck.Utils
{
    public class ScreenSizeScaler
    {
        public virtual Rect ConstrainTo1080p(LocalScreenInfo screenInfo)
        {
            double screenWidth = screenInfo.Width;
            double screenHeight = screenInfo.Height;

            // A side that truncates to zero also skips scaling. 1365x767 returns 1364x766, while
            // 1600x1200 is not below both limits, so it is scaled to 1440x1080.
            if ((int)screenWidth == 0 || (int)screenHeight == 0 ||
                (screenWidth < 1920 && screenHeight < 1080))
            {
                return NewEvenRect((int)screenWidth, (int)screenHeight);
            }

            double aspectRatio = screenWidth / screenHeight;

            const double sixteenNineRatio = 16.0 / 9;

            // At 16:9 or narrower the height is pinned to 1080: 2560x1600 has ratio 1.6 and scale
            // 0.675, giving a width of 1728. Wider screens pin the width instead: 3440x1440 scales
            // by about 0.558 to a height of 803, made even as 802. Neither branch enlarges a side.
            if (aspectRatio <= sixteenNineRatio)
            {
                int resultHeight = 1080;
                double scale = resultHeight / screenHeight;
                int resultWidth = (int) (screenWidth * scale);

                return NewEvenRect(resultWidth, resultHeight);
            }
            else
            {
                int resultWidth = 1920;
                double scale = resultWidth / screenWidth;
                int resultHeight = (int)(screenHeight * scale);

                return NewEvenRect(resultWidth, resultHeight);
            }
        }

        private Rect NewEvenRect(int width, int height)
        {
            return new Rect
            {
                Width = EnsureEven(width),
                Height = EnsureEven(height),
            };
        }

        /// <summary>
        /// Odd values drop by one, so rounding never makes a side larger.
        /// </summary>
        private int EnsureEven(int i)
        {
            if (i%2 != 0) return i - 1;
            return i;
        }

        public class Rect
        {
            public int Width { get; set; }
            public int Height { get; set; }

            protected bool Equals(Rect other)
            {
                return Width == other.Width && Height == other.Height;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((Rect) obj);
            }

            public override int GetHashCode()
            {
                return Width*397 ^ Height;
            }
        }
    }
}
