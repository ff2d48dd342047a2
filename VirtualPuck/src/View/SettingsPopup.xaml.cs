/*
 * A settings popup window points one arrow, RightArrow, out of its right side. The constructor
 * registers that glyph under PopupSide.Right, and UpdateArrowPoints stores the arrow tip's screen
 * position in ArrowPoints. Explicit IPopup members forward to the window's own Top, Left, Topmost,
 * Show, Hide, Activate, Close and Visibility. Alt+F4 with the popup focused closes the owner
 * window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VirtualPuck.Utils;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for SettingsPopup.xaml
    /// </summary>
    public partial class SettingsPopup : Window,IPopup
    {
        public SettingsPopup()
        {
            InitializeComponent();

            ArrowGlyphs = new Dictionary<PopupSide, FrameworkElement> { { PopupSide.Right, RightArrow } };
            // Empty until UpdateArrowPoints first runs.
            ArrowPoints = new Dictionary<PopupSide, Point>();
        }

        public void UpdateArrowPoints()
        {
            // Unlike a centred arrow, the tip stays at a fixed height of 40 units from the top
            // whatever the window height: for ActualWidth 300 the local point is (307, 40) before
            // conversion to screen coordinates, which needs the window to be shown.
            ArrowPoints[PopupSide.Right] = PointToScreen(new Point(ActualWidth + 7, 40));
        }

        public Dictionary<PopupSide, FrameworkElement> ArrowGlyphs { get; private set; }

        public Dictionary<PopupSide, Point> ArrowPoints { get; private set; }

        public FrameworkElement ContentRoot
        {
            get
            {
                return contentRoot;
            }
        }

        /// <summary>
        /// Alt+F4 is reported as Key.System with F4 in SystemKey. The owner closes if there is one,
        /// and nothing happens when Owner is null.
        /// </summary>
        private void SettingsPopup_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                if (this.Owner != null)
                {
                    this.Owner.Close();
                }
            }
        }

        #region Implementation of IPopup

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

        bool IPopup.Activate()
        {
            return Activate();
        }

        void IPopup.Close()
        {
            Close();
        }

        Visibility IPopup.Visibility
        {
            get
            {
                return Visibility;
            }
        }
        #endregion
    }
}
