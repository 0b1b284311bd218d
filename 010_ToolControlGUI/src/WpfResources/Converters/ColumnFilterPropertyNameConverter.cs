using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// Gives the name of the property a grid column shows: its sort member path, else the path of
    /// its binding; null for anything else.
    /// </summary>
    public class ColumnFilterPropertyNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DataGridColumn column))
                return null;
            if (!String.IsNullOrEmpty(column.SortMemberPath))
                return column.SortMemberPath;
            return ((column as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
