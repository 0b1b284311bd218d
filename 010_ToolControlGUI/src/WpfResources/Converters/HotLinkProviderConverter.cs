/*
 * Multi-value converter that builds hot-link menu items. values[0] is the clicked element and
 * values[1] is the display manager info. For a DataGridRow it climbs the visual tree to the owning
 * DataGrid and gathers options from every selected item. For any other element it uses that
 * element's DataContext alone. Either way the list goes to
 * HotLinkOptionToMenuItemConverter.Convert, and any failure yields UnsetValue.
 */
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlGUI.Shared;

namespace ToolControlGUI.WpfResources.Converters
{
    public class HotLinkProviderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Stops while either binding is still unresolved, before any element is cast.
                if (ConverterUtils.ArrayHasBadBinding(values)) return DependencyProperty.UnsetValue;

                IDisplayManagerInfo ddmInfo = values[1] as IDisplayManagerInfo;
                if (ddmInfo == null) return DependencyProperty.UnsetValue;

                DataGridRow row = values[0] as DataGridRow;
                // A row is only a container here. The options come from the grid's whole
                // selection, not from the row's own item, so the DataGrid ancestor has to be found
                // first.
                if (row != null)
                {
                    //find datagrid:
                    DependencyObject visualParent = row;
                    while (visualParent != null && !(visualParent is DataGrid)) visualParent = VisualTreeHelper.GetParent(visualParent);
                    if (visualParent != null)
                    {
                        List<HotLinkOption> hotLinks = new List<HotLinkOption>();

                        DataGrid grid = visualParent as DataGrid;
                        // isSingleSelect is true only when exactly one item is selected. With
                        // three selected rows, each provider is asked with false, and the count 3
                        // is passed on with the combined list.
                        bool isSingleSelect = grid.SelectedItems.Count == 1;
                        foreach (object o in grid.SelectedItems)
                        {
                            IHotLinkListProvider dgrd = o as IHotLinkListProvider;
                            if (dgrd != null) hotLinks.AddRange(dgrd.GetHotLinkOptions(isSingleSelect));
                        }

                        return HotLinkOptionToMenuItemConverter.Convert(hotLinks, grid.SelectedItems.Count, ddmInfo);
                    }

                    return DependencyProperty.UnsetValue;
                }
                else
                {
                    FrameworkElement fe = values[0] as FrameworkElement;
                    if (fe != null)
                    {
                        IHotLinkListProvider dgrd = fe.DataContext as IHotLinkListProvider;
                        if (dgrd != null)
                        {
                            // Outside a grid the element stands for one item, so single-select
                            // options are requested and a count of 1 is passed.
                            return HotLinkOptionToMenuItemConverter.Convert(dgrd.GetHotLinkOptions(true), 1, ddmInfo);
                        }

                        return DependencyProperty.UnsetValue;
                    }
                    else return DependencyProperty.UnsetValue;
                }
            }
            catch (Exception ex)
            {
                // This also covers a values array shorter than two, whose index error lands here.
                // It is logged and no menu is produced.
                Common.Log.Write(ex);
                return DependencyProperty.UnsetValue;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
