/*
 * Builds the hot-link menu items for the rows selected in a report data grid. values[0] is a row,
 * values[1] the display manager info and values[2] the grid's view model. The row is used only to
 * find its enclosing DataGrid, whose whole selection is then passed on.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Common;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;

namespace ToolControlGUI.WpfResources.Converters
{
  public class ReportDataHotLinkProviderConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        if (ConverterUtils.ArrayHasBadBinding(values)) return DependencyProperty.UnsetValue;
        var displayManagerInfo = values[1] as IDisplayManagerInfo;
        if (displayManagerInfo == null) return DependencyProperty.UnsetValue;
        if (values[0] is not DataGridRow row) return DependencyProperty.UnsetValue;
        if (values[2] is not ReportDataGridVM gridVM) return DependencyProperty.UnsetValue;
        DependencyObject parentGrid = row;
        while (parentGrid != null && parentGrid is not DataGrid) parentGrid = VisualTreeHelper.GetParent(parentGrid);
        if (parentGrid == null) return DependencyProperty.UnsetValue;
        var grid = parentGrid as DataGrid;
        var isSingleSelection = grid.SelectedItems.Count == 1;
        // Every selected item must be a DataRowView, otherwise Cast throws and the catch returns
        // UnsetValue. The selection count is passed along as well, so the menu can depend on how
        // many rows are chosen.
        return HotLinkOptionToMenuItemConverter.Convert(gridVM.GetHotLinkOptions(grid.SelectedItems.Cast<DataRowView>().ToList(), isSingleSelection), grid.SelectedItems.Count, displayManagerInfo);
      }
      catch (Exception ex)
      {
        Log.Write(ex);
        return DependencyProperty.UnsetValue;
      }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
