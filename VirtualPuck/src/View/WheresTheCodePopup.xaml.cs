/*
 * A popup window points one arrow, topArrow, up out of its top edge and opens with the room combo
 * box ready for typing. Once the combo loads, its editable text box gets focus with the caret at
 * the end, and the drop-down opens. UpdateArrowPoints stores the arrow tip's screen position under
 * PopupSide.Top. IPopup members forward to the window's own members, and Alt+F4 closes the owner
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
    /// Interaction logic for WheresTheCodePopup.xaml
    /// </summary>
    public partial class WheresTheCodePopup : Window, IPopup
    {
        public WheresTheCodePopup()
        {
            InitializeComponent();

            // Top is the only registered side.
            ArrowGlyphs = new Dictionary<PopupSide, FrameworkElement> { { PopupSide.Top ,  topArrow} };
            ArrowPoints = new Dictionary<PopupSide, Point>();

            // Template parts such as the editable text box exist only once the template is
            // applied, so the lookup waits for Loaded.
            SelectRoomCombo.Loaded += SelectRoomCombo_Loaded;
        }

        void SelectRoomCombo_Loaded(object sender, RoutedEventArgs e)
        {
            // PART_EditableTextBox is the standard ComboBox template part for typed text. It is
            // missing when the combo is not editable, so the as-cast yields null and the whole
            // step is skipped.
            var textbox = SelectRoomCombo.Template.FindName("PART_EditableTextBox", SelectRoomCombo) as TextBox;
            if (textbox != null)
            {
                textbox.Focus();
                // Placing the caret after the existing text lets typing append instead of
                // replacing a selection.
                textbox.SelectionStart = textbox.Text.Length;
                SelectRoomCombo.IsDropDownOpen = true;
            }
        }

        public void UpdateArrowPoints()
        {
            // The x position is half the ContentHolder width plus half the arrow width plus 3, on
            // the top edge: a 300-wide holder with a 20-wide arrow gives local (163, 0). Both
            // widths are ActualWidth values, so this needs layout to have run and the window to be
            // shown.
            ArrowPoints[PopupSide.Top] = PointToScreen(new Point((ContentHolder.ActualWidth / 2) + (topArrow.ActualWidth / 2) + 3, 0));
        }

        public Dictionary<PopupSide, FrameworkElement> ArrowGlyphs { get; private set; }

        public Dictionary<PopupSide, Point> ArrowPoints { get; private set; }

        public FrameworkElement ContentRoot
        {
            get { return contentRoot; }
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
        /// Handles Alt+F4, which WPF reports as Key.System with F4 in SystemKey. The owner window
        /// closes, and nothing happens when Owner is null.
        /// </summary>
        private void WheresTheCodePopup_OnPreviewKeyDown(object sender, KeyEventArgs e)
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
