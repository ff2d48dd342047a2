/*
 * A popup window exposes itself through IPopup by forwarding each interface member to the Window's
 * own property or method of the same name. Explicit implementation keeps those members off the
 * class's public surface, but IPopup callers still read and move this same window. ContentRoot
 * hands out the contentRoot element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VirtualPuck.Utils;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for ConnectedAndSharePopup.xaml
    /// </summary>
    public partial class ConnectedAndSharePopup : Window, IPopup
    {
        public ConnectedAndSharePopup()
        {
            InitializeComponent();
        }

        public void UpdateArrowPoints()
        {

        }

        #region Implementation of IPopup

        /// <summary>
        /// Lets IPopup holders reach the underlying WPF window, which is this object.
        /// </summary>
        public Window Window
        {
            get { return this; }
        }

        double IPopup.Top
        {
            get { return Top; }
            set { Top = value; }
        }

        double IPopup.Left
        {
            get { return Left; }
            set { Left = value; }
        }

        /// <summary>
        /// Read-only through IPopup, so callers can check whether the popup is shown but cannot
        /// change visibility this way.
        /// </summary>
        Visibility IPopup.Visibility
        {
            get
            {
                return Visibility;
            }
        }

        bool IPopup.Topmost
        {
            get { return Topmost; }
            set { Topmost = value; }
        }

        void IPopup.Show()
        {
            Show();
        }

        void IPopup.Hide()
        {
            Hide();
        }

        bool IPopup.IsActive
        {
            get { return IsActive; }
        }

        /// <summary>
        /// Passes on Window.Activate's result, true only if the window became the foreground
        /// window.
        /// </summary>
        bool IPopup.Activate()
        {
            return Activate();
        }

        void IPopup.Close()
        {
            Close();
        }

        #endregion

        public Dictionary<PopupSide, FrameworkElement> ArrowGlyphs { get; private set; }

        public Dictionary<PopupSide, Point> ArrowPoints { get; private set; }

        /// <summary>
        /// Returns the contentRoot element.
        /// </summary>
        public FrameworkElement ContentRoot
        {
            get
            {
                return contentRoot;
            }
        }
    }
}
