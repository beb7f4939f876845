/*
 * Converts a TreeViewItem container to true when it sits at index 0 among its parent's items,
 * using the index from the owning ItemsControl's container generator.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvraFen.Views.Panels.Tools.Converters
{
    public class TreeViewFirstLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = (TreeViewItem)value;
            // Finds the tree or parent item whose generator created this container.
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
            // True when the item holds its parent's first index, 0.
            return item != null && itemsControl.ItemContainerGenerator.IndexFromContainer(item) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns false instead of throwing.
            return false;
        }
    }
}
