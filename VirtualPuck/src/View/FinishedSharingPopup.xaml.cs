using System.Collections.Generic;
using System.Windows;
using VirtualPuck.Utils;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for FinishedSharingPopup.xaml: the reminder after sharing stops. The
    /// other IPopup members are the Window's own.
    /// </summary>
    public partial class FinishedSharingPopup : Window, IPopup
    {
        public FinishedSharingPopup()
        {
            InitializeComponent();
            ArrowPoints = new Dictionary<PopupSide, Point>();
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
