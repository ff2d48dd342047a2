using System.Windows;
using GalaSoft.MvvmLight.Threading;
using VirtualPuck.Utils;
using System.Windows.Media.Animation;

namespace VirtualPuck.Application
{
    /// <summary>
    /// Every popup in ConnectedWindow uses RegionBased.
    /// </summary>
    public enum PopupBindingStrategy
    {
        FlipFlop,
        BumpBack,
        /// <summary>
        /// The popup's position is dependent on the owner's ActualWidth or ActualHeight.
        /// </summary>
        RegionBased
    }
}
