/*
 * Climbs the logical tree from an element's parent upward. It returns the first ancestor whose
 * type exactly equals the given type, so subclasses do not match, or null at the root.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace VirtualPuck.Utils
{
    public class ParentFinder
    {
        public virtual DependencyObject GetParent(DependencyObject current, System.Type type)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(current);
            if (parent == null) return null;
            if (parent.GetType().Equals(type)) return parent;
            return GetParent(parent, type);
        }
    }
}
