/*
 * A WPF Animatable that holds one double Value and a Name as dependency properties, so a
 * storyboard can animate Value like any other animatable property.
 */
namespace VirtualPuck.Utils
{
    using System.Windows;
    using System.Windows.Media.Animation;
    // Create dependency properties in order to animate a WPF 3D object
    public class AnimatableDouble : Animatable
    {
        /// <summary>
        /// Starts at 0.0 until it is set or animated.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(AnimatableDouble), new UIPropertyMetadata(0.0));

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(AnimatableDouble), new UIPropertyMetadata("(unnamed)"));

        public string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// Returns this object rather than a new instance, so any Freezable copy made of it yields
        /// this same object.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return this;
        }
    }
}
