/*
 * Passes tree view selections to the navigation object in the DataContext and, when that object
 * asks for it, scrolls the newly selected item into view once. One handler sets the selected
 * screen object, and the other checks and clears a one-shot scroll flag before scheduling the
 * scroll.
 */
using ToolControlSystem.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Interaction logic for BasicScreenTree.xaml
    /// </summary>
    public partial class BasicScreenTree : UserControl
    {
        public BasicScreenTree()
        {
            InitializeComponent();
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            IBasicScreenNavigation nav = DataContext as IBasicScreenNavigation;
            if (nav != null)
            {
                // Items that are not screen objects, and a cleared selection, both give null here.
                IScreenObject screenObject = e.NewValue as IScreenObject;
                nav.SelectedScreenObject = screenObject;
            }
        }

        private void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                IBasicScreenNavigation nav = DataContext as IBasicScreenNavigation;
                if (nav != null)
                {
                    if (nav.ScrollNextChange)
                    {
                        // Clearing the flag first means only this selection scrolls until the flag
                        // is set again.
                        nav.ScrollNextChange = false;
                        // ContextIdle runs after pending layout and render work, so the item has
                        // its final position when it scrolls.
                        item.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, 
                            new System.Action(() =>
                            {
                                try
                                {
                                    item.BringIntoView();
                                }
                                catch (System.Exception ex)
                                {
                                    // Exceptions are logged here so they do not escape the
                                    // dispatcher callback.
                                    Common.Log.Write(ex);
                                }
                            }));
                    }
                }
                // Selected bubbles, so marking it handled stops parent items from running this
                // handler again.
                e.Handled = true;
            }
        }
    }
}
