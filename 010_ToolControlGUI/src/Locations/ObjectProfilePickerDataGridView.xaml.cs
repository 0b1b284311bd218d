using System;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Interaction logic for ObjectProfilePickerDataGridView.xaml
    /// </summary>
    public partial class ObjectProfilePickerDataGridView : UserControl
    {
        public ObjectProfilePickerDataGridView()
        {
            InitializeComponent();
        }

        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // DataGrid (unlike ListView) doesn't automatically scroll back to the end of the list after sorting, if the last object is scrolled into view.
            // So, we subscribe to the LayoutUpdated event here, so that ScrollIntoView gets called when the list layout is changed due to sorting.
            // That event handler then un-subscribes itself so that it is inactive for future events.
            this.PrimaryDataGrid.LayoutUpdated += OnPostSortLayoutUpdated;
        }

        /// <summary>
        /// Runs once after the layout pass that follows a sort, so the re-sorted rows already have
        /// their new positions. Unsubscribing first keeps later layout passes from scrolling again.
        /// </summary>
        private void OnPostSortLayoutUpdated(object? sender, EventArgs e)
        {
            this.PrimaryDataGrid.LayoutUpdated -= OnPostSortLayoutUpdated;

            // With no selection there is nothing to keep in view, so the grid's scroll position is
            // left as it is.
            object? selectedItem = this.PrimaryDataGrid.SelectedItem;
            if (selectedItem != null)
                this.PrimaryDataGrid.ScrollIntoView(selectedItem);
        }
    }
}
