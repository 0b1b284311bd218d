/*
 * Code-behind for a tree picker that passes the newly selected LocationTreeNode to its
 * LocationTreePickerOverlayVM data context and scrolls each selected item into view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Common;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Interaction logic for LocationTreePickerView.xaml
    /// </summary>
    public partial class LocationTreePickerView : UserControl
    {
        public LocationTreePickerView()
        {
            InitializeComponent();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Skips the update when there is no data context or WPF has set it to the
                // DisconnectedSource placeholder; otherwise the cast assumes a
                // LocationTreePickerOverlayVM.
                if (this.DataContext != null && this.DataContext != BindingOperations.DisconnectedSource)
                {
                    // Any item that is not a LocationTreeNode gives null, which clears
                    // SelectedNode.
                    LocationTreeNode? treeNode = e.NewValue as LocationTreeNode;
                    ((LocationTreePickerOverlayVM)this.DataContext).SelectedNode = treeNode;
                }
            }
            catch (Exception error)
            {
                Log.Write(error);
            }
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem? item = sender as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
                // Stops the bubbling Selected event here so enclosing items do not handle it too.
                e.Handled = true;
            }
        }
    }
}
