/*
 * Filters a column's dropdown choices so that a field already mapped to another column is not
 * offered again. The values are the full choice list, the mapping array and the column index.
 */
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.DisplayClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.Shared.Importers
{
	public class HeaderChoicesConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if(values.ArrayHasBadBinding())
			{
				return DependencyProperty.UnsetValue;
			}
			List<NameId> allChoices = values[0] as List<NameId>;
			NameId[] assigned = values[1] as NameId[];
			Int32 columnIdx = (Int32) values[2];
			// A negative index or a list that is not of the expected type gives the unfiltered
			// list.
			if(columnIdx < 0 || allChoices == null || assigned == null)
			{
				return allChoices;
			}
			// Matching is by reference. For example, with choices A, B, C and mappings [B, null],
			// column 1 is offered A and C, while column 0 still sees B.
			return allChoices
				.Where(c => !assigned.Contains(c) ||
					ReferenceEquals(assigned[columnIdx], c))
				.ToList();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
