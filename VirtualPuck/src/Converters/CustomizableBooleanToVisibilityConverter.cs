/*
 * Passes Visibility.Visible first and Visibility.Collapsed second to the BooleanConverter base.
 */
using System.Windows;

namespace VirtualPuck.Converters
{
    public sealed class CustomizableBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public CustomizableBooleanToVisibilityConverter()
            : base(Visibility.Visible, Visibility.Collapsed)
        {
        }
    }
}
