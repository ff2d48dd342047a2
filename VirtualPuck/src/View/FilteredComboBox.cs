using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VirtualPuck.View
{
    /// <summary>
    /// An editable combo box whose list shows only the items whose text (DisplayMemberPath)
    /// contains what has been typed.
    /// </summary>
    public class FilteredComboBox : ComboBox
    {
        public FilteredComboBox()
        {
            IsEditable = true;
            // Text search would auto-complete the typed text into a matching item, which works
            // against the filter.
            IsTextSearchEnabled = false;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            var view = CollectionViewSource.GetDefaultView(ItemsSource);
            // View is null when ItemsSource is null. When the text matches the selected item, the
            // list keeps its current filter, so picking an item does not narrow the list down to
            // just that item.
            if (view == null || SelectedItem != null && ItemText(SelectedItem) == Text)
                return;

            string typed = Text;
            // The filter uses the text captured at this key press. Empty text matches every item.
            view.Filter = item => ItemText(item).IndexOf(typed, StringComparison.CurrentCultureIgnoreCase) >= 0;
            IsDropDownOpen = true;
        }

        private string ItemText(object item)
        {
            // DisplayMemberPath is treated as a single property name. A nested path finds no
            // property, so the item itself is used.
            var property = string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            // A null value becomes an empty string.
            return Convert.ToString(property != null ? property.GetValue(item) : item);
        }
    }
}
