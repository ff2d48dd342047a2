/*
 * Reports whether an object lies inside a Popup by searching its logical ancestors for one; a null
 * source gives false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VirtualPuck.Utils
{
    public class PopupClickDetector
    {
        private readonly ParentFinder parentFinder;

        public PopupClickDetector(ParentFinder parentFinder)
        {
            this.parentFinder = parentFinder;
        }

        public virtual bool IsInPopup(object source)
        {
            if (source == null) return false;
            // A source that is not a DependencyObject makes this cast throw.
            DependencyObject parent = parentFinder.GetParent((DependencyObject) source, typeof (Popup));
            return parent != null;
        }
    }
}
