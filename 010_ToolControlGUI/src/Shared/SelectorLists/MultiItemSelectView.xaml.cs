using System.Windows;
using System.Windows.Controls;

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
    }
}
