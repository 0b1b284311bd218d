/*
 * Packs a DataGrid column, its filter text and an optional TextBox into a three-item array: the
 * text, the column's property name, and a callback that clears the TextBox on the UI thread.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.Shared;

namespace ToolControlGUI.WpfResources.Converters
{
    public class ColumnFilterCloneConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var testBox = values[2] as TextBox;
            if (!(values[0] is DataGridColumn aColumn) || !(values[1] is string sourceFilterText))
            {
                // A missing column or text still yields three items, all null, so the array keeps
                // its shape.
                return new object[3];
            }
            string propertyName = new ColumnFilterPropertyNameConverter().Convert(aColumn, typeof(string), null, culture) as string;
            Action aCallback = () => ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
            {
                // A missing TextBox makes the callback do nothing.
                testBox?.Clear();
            });
            return new object[] { sourceFilterText, propertyName, aCallback };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
