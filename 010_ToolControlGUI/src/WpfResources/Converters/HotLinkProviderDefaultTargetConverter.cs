/*
 * Finds the command that a hot-link provider's default entry would run. values[0] is the provider
 * and values[1] the display manager info. The provider's options are turned into menu items, and
 * the first item, or else its first sub-item, supplies the command data.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Common;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.WpfResources.Converters
{
  public class HotLinkProviderDefaultTargetConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        if (ConverterUtils.ArrayHasBadBinding(values)) return DependencyProperty.UnsetValue;
        var displayManagerInfo = values[1] as IDisplayManagerInfo;
        if (displayManagerInfo == null) return DependencyProperty.UnsetValue;
        var hotLinkListProvider = values[0] as IHotLinkListProvider;
        if (hotLinkListProvider is null) return DependencyProperty.UnsetValue;
        var menuItems = HotLinkOptionToMenuItemConverter.Convert(hotLinkListProvider.GetHotLinkOptions(true), 1, displayManagerInfo);
        var menuItem = menuItems.FirstOrDefault();
        if (menuItem == null) return DependencyProperty.UnsetValue;
        // Returning null means a default target exists but is disabled, while UnsetValue means no
        // target was found.
        if (menuItem.CommandData != null) return menuItem.IsEnabled ? menuItem.CommandData : null;
        if (menuItem.SubMenuItems == null) return DependencyProperty.UnsetValue;
        var subMenuItem = menuItem.SubMenuItems.FirstOrDefault();
        return subMenuItem == null ? DependencyProperty.UnsetValue : subMenuItem.IsEnabled ? subMenuItem.CommandData : null;
      }
      catch (Exception ex)
      {
        // Any exception is logged and then falls through to UnsetValue, so the binding gets no
        // value instead of failing.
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
