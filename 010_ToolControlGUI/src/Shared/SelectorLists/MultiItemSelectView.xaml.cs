using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// Interaction logic for MultiItemSelectView.xaml
    /// </summary>
    public partial class MultiItemSelectView : UserControl
    {
        public MultiItemSelectView()
        {
            InitializeComponent();
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, so anything filtering on this box sees the
            // empty filter at once.
            FilterTextBox.Clear();
        }

        private void ItemsListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Single-select mode never enables Finish: the item tapped is the choice, so it alone
            // is marked and the selection finished at once.
            var vm = DataContext as MultiItemSelectVM;
            if (vm?.ListBoxSelectionMode == SelectionMode.Single &&
                ItemsControl.ContainerFromElement((ListBox)sender, (DependencyObject)e.OriginalSource) is ListBoxItem container &&
                container.Content is SelectableScreenObject item)
            {
                foreach (var shown in vm.Items)
                    shown.IsSelected = ReferenceEquals(shown, item);
                vm.FinishCommand.Execute(null);
            }
        }
    }
}
