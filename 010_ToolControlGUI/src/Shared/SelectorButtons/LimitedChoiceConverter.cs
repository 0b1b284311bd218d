/*
 * Multi-value converter that pages a list of screen objects for a button grid. It returns either
 * the whole list or the slice for one page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using ToolControlSystem.Interfaces;
using ToolControlGUI.WpfResources;
using ToolControlGUI.WpfResources.Converters;
using ToolControlOperations;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public class LimitedChoiceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue makes WPF fall back to the binding's fallback value.
            if (values.ArrayHasBadBinding())
            {
                return DependencyProperty.UnsetValue;
            }

            // The bindings must arrive in this order: choices, page number, rows, columns.
            var choices = values[0] as ObservableCollectionRange<IScreenObject>;
            var pageNumberBeingDisplayed = (int)values[1];
            var numRows = (int)values[2];
            var numCols = (int)values[3];
            // For example, a 2x4 grid holds 8 buttons per page. Page numbers start at 0, so page 2
            // shows items 16..23.
            var buttonsPerPage = numRows * numCols;

            // When everything fits on one page, the original collection is returned, not a copy.
            if (choices.Count <= buttonsPerPage)
            {
                return choices;
            }


            // Skip takes the page number times buttonsPerPage as the count of items to skip.
            return new ObservableCollectionRange<IScreenObject>(choices.Skip(pageNumberBeingDisplayed * buttonsPerPage).Take(buttonsPerPage).ToList());
        }

        /// <summary>
        /// The binding is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
