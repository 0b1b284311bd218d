/*
 * Code-behind for a WPF view that keeps the selected grid row visible after a sort. The sorting
 * handler defers the work to the next layout pass, when the rows are in their new order, and that
 * pass scrolls to the selection.
 */
using System;
using System.Windows.Controls;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// Interaction logic for TemplateMainEditorView.xaml
    /// </summary>
    public partial class TemplateMainEditorView : UserControl
    {
        public TemplateMainEditorView()
        {
            InitializeComponent();
        }
        private void OnDataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            PrimaryDataGrid.LayoutUpdated += OnPostSortLayoutUpdated;
        }

        private void OnPostSortLayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribed first so the scroll runs once per sort, not on every later layout pass.
            PrimaryDataGrid.LayoutUpdated -= OnPostSortLayoutUpdated;

            object selected = PrimaryDataGrid.SelectedItem;
            if (selected != null)
            {
                PrimaryDataGrid.ScrollIntoView(selected);
            }
        }
    }
}
