using System.Collections.Generic;
using System.Windows;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for ConnectedMenuPopup.xaml: the disconnect and quit menu. The
    /// other IPopup members are the Window's own.
    /// </summary>
    public partial class ConnectedMenuPopup : Window, IPopup
    {
        public ConnectedMenuPopup()
        {
            InitializeComponent();
            ArrowPoints = new Dictionary<PopupSide, Point>();

            // The menu stays open while the mouse is over it.
            var connectedWindowViewModel = (ConnectedWindowViewModel)((ViewModelLocator)DataContext).ConnectedWindowViewModel;
            MouseEnter += (sender, e) => connectedWindowViewModel.MouseOverMenuCommand.Execute(true);
            MouseLeave += (sender, e) => connectedWindowViewModel.MouseOverMenuCommand.Execute(false);
        }

        /// <summary>
        /// Region-based placement needs no arrow point.
        /// </summary>
        public void UpdateArrowPoints()
        {
        }

        public Dictionary<PopupSide, FrameworkElement> ArrowGlyphs { get; private set; }

        public Dictionary<PopupSide, Point> ArrowPoints { get; private set; }

        public FrameworkElement ContentRoot
        {
            get { return contentRoot; }
        }

        public Window Window
        {
            get { return this; }
        }
    }
}
