/*
 * Abstraction over a WPF popup window: position, size, topmost flag and visibility, calls to show,
 * hide, close and activate it, and arrow glyphs and arrow points keyed by PopupSide.
 */
using System.Collections.Generic;
using System.Windows;

namespace VirtualPuck.Utils
{
    public interface IPopup
    {
        void UpdateArrowPoints();
        Dictionary<PopupSide, FrameworkElement> ArrowGlyphs { get; }
        Dictionary<PopupSide, Point> ArrowPoints { get; }
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        bool Topmost { get; set; }

        void Show();
        void Hide();
        void Close();

        FrameworkElement ContentRoot { get; }
        /// <summary>
        /// Gives callers the underlying WPF Window when they need more than this interface offers.
        /// </summary>
        Window Window { get; }
        Visibility Visibility { get; }
        bool IsActive { get; }

        bool Activate();
    }
}
