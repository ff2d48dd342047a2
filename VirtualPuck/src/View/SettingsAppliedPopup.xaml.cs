/*
 * A popup window points a single arrow glyph, RightArrow, out of its right side. The constructor
 * registers that glyph under PopupSide.Right, and UpdateArrowPoints later fills ArrowPoints with
 * the arrow tip's screen position. Every IPopup member forwards to the matching Window member.
 * Alt+F4 pressed while the popup has focus closes its owner window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using VirtualPuck.Utils;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for SettingsAppliedPopup.xaml
    /// </summary>
    public partial class SettingsAppliedPopup : Window, IPopup
    {
        public SettingsAppliedPopup()
        {
            InitializeComponent();

            // Right is the only side with a glyph, so lookups for any other side miss.
            ArrowGlyphs = new Dictionary<PopupSide, FrameworkElement> { { PopupSide.Right, RightArrow } };
            // The dictionary stays empty until UpdateArrowPoints runs, so reading the Right entry
            // before that throws KeyNotFoundException.
            ArrowPoints = new Dictionary<PopupSide, Point>();
        }

        public void UpdateArrowPoints()
        {
            // The tip sits 7 units past the right edge, halfway down: for ActualWidth 200 and
            // ActualHeight 80 the local point is (207, 40). PointToScreen throws if the window is
            // not yet connected to a presentation source, so call this after the popup is shown.
            ArrowPoints[PopupSide.Right] = PointToScreen(new Point(ActualWidth + 7, ActualHeight / 2));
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

        /// <summary>
        /// Alt+F4 arrives as Key.System with the real key in SystemKey. The owner is closed, and
        /// the event is not marked handled.
        /// </summary>
        private void SettingsAppliedPopup_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                if (this.Owner != null)
                {
                    this.Owner.Close();
                }
            }
        }
    }
}
