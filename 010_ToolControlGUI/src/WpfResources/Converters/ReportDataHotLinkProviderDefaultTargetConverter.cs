/*
 * Finds the command for a report row's primary navigation link. values[0] is the row as a
 * DataRowView and values[1] the display manager info. The row is wrapped in a hot-link list
 * provider, its primary option is turned into menu items, and the first item, or else its first
 * sub-item, supplies the command data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Common;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;

namespace ToolControlGUI.WpfResources.Converters
{
  public class ReportDataHotLinkProviderDefaultTargetConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        if (ConverterUtils.ArrayHasBadBinding(values)) return DependencyProperty.UnsetValue;
        var displayManagerInfo = values[1] as IDisplayManagerInfo;
        if (displayManagerInfo == null) return DependencyProperty.UnsetValue;
        var rowView = values[0] as DataRowView;
        if (rowView != null)
        {
          var hotLinkProvider = new ReportRowDataHotLinkListProvider(rowView);
          var defaultHotLink = hotLinkProvider.GetPrimaryNavigationOption(displayManagerInfo.DbConnectionString);
          if (defaultHotLink != null)
          {
            // The single option is wrapped in a one-element list and converted with a selection
            // count of 1.
            var menuItems = HotLinkOptionToMenuItemConverter.Convert(new List<ToolControlSystem.DisplayClasses.HotLinkOption> { defaultHotLink }, 1, displayManagerInfo);
            var menuItem = menuItems.FirstOrDefault();
            if (menuItem != null)
            {
              // Command data is returned whatever the menu item's IsEnabled says.
              if (menuItem.CommandData != null) return menuItem.CommandData;
              // An empty sub-item list gives null here rather than UnsetValue.
              if (menuItem.SubMenuItems != null) return menuItem.SubMenuItems.FirstOrDefault()?.CommandData;
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Write(ex);
      }
      return DependencyProperty.UnsetValue;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
