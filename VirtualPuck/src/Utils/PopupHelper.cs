/*
 * Static helpers for placing a popup beside a parent element. They provide side lookups for
 * PopupSide and Region, and a position calculation that sets the popup off from the parent by a
 * pixel gap on the side given by the region.
 */
using System.Windows;

namespace VirtualPuck.Utils
{
    public class PopupHelper
    {
        /// <summary>
        /// Any side not listed, including Bottom, maps to Top.
        /// </summary>
        public static PopupSide Opposing(PopupSide side)
        {
            switch (side)
            {
                case PopupSide.Left:
                    return PopupSide.Right;
                case PopupSide.Right:
                    return PopupSide.Left;
                case PopupSide.Top:
                    return PopupSide.Bottom;
                default:
                    return PopupSide.Top;
            }
        }

        /// <summary>
        /// Each listed region maps to the side of the same name; any other region gives Bottom.
        /// </summary>
        public static PopupSide Opposing(Region region)
        {
            switch (region)
            {
                case Region.Left:
                    return PopupSide.Left;
                case Region.Right:
                    return PopupSide.Right;
                case Region.Top:
                    return PopupSide.Top;
                default:
                    return PopupSide.Bottom;
            }
        }

        /// <summary>
        /// For example, Region.Top with a parent at (100,50) sized 200x40 and an offset of 8 gives
        /// (100,98), just below the parent. Region.Right subtracts the popup's own width so the
        /// popup lands left of the parent.
        /// </summary>
        public static Vector PopupPosition(Region region, Size parentSize, Size popupSize, Vector parentPosition, int offsetPx)
        {
            switch (region)
            {
                case Region.Top:
                    return new Vector(parentPosition.X, parentPosition.Y + parentSize.Height + offsetPx);
                case Region.Left:
                    return new Vector(parentPosition.X + parentSize.Width + offsetPx, parentPosition.Y);
                case Region.Right:
                    return new Vector(parentPosition.X - popupSize.Width - offsetPx, parentPosition.Y);
                case Region.Bottom:
                    return new Vector(parentPosition.X, parentPosition.Y - popupSize.Height - offsetPx);
            }
            return parentPosition;
        }
    }
}
