/*
 * Finds the stored filter for a DataGrid column by its property name and returns that filter's
 * text for display. When a filter exists, it also runs the given command with the property name
 * and a callback that clears the TextBox on the UI thread, so each refresh of the binding repeats
 * that side effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Shared;

namespace ToolControlGUI.WpfResources.Converters
{
    public class ColumnFilterPreloadConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is DataGridColumn aColumn) || !(values[2] is Dictionary<string, MultiTermFilter> filterDict) || !(values[3] is ICommand additionalCommand))
            {
                // The column, dictionary and command are required; the TextBox in values[1] may be
                // absent.
                return null;
            }
            string propertyName = new ColumnFilterPropertyNameConverter().Convert(aColumn, typeof(string), null, culture) as string;
            if (filterDict.TryGetValue(propertyName, out MultiTermFilter filter))
            {
                var testBox = values[1] as TextBox;
                Action aCallback = () => ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
                {
                    testBox?.Clear();
                });
                additionalCommand.Execute(new object[] { propertyName, aCallback });
            }
            // filter stays null when the lookup fails, so an unfiltered column shows no text.
            return filter?.FilterText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
