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
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
            // True only when the parent's container generator reports no index (-1) for this item.
            return item != null && itemsControl.ItemContainerGenerator.IndexFromContainer(item) == -1;
        }

        /// <summary>
        /// One-way use only; ConvertBack always returns false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
