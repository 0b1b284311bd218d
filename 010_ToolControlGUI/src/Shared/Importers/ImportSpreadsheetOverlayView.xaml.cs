using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.Importers
{
	/// <summary>
	/// Interaction logic for ImportSpreadsheetOverlayView.xaml
	/// </summary>
	public partial class ImportSpreadsheetOverlayView : UserControl
	{
		public ImportSpreadsheetOverlayView()
		{
			InitializeComponent();
		}

		private void AutoGenerateColumnHandler(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			// Indexer path "[name]" binds by field name, so headers with spaces, dots or slashes
			// still bind, which a plain property path would misread.
			e.Column = new DataGridTextColumn()
			{
				Binding = new System.Windows.Data.Binding($"[{e.Column.Header}]"),
				Header = e.Column.Header
			};
		}

		/// <summary>
		/// A field picked in a column header maps that column: the header choice command gets the
		/// column's index (the combo box's Tag) and the field.
		/// </summary>
		private void OnHeaderChoiceChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
			if (e.AddedItems.Count == 1 && sender is ComboBox comboBox && comboBox.Tag is int columnIndex)
			{
				(ImportGrid.Tag as ICommand)?.Execute(new object[] { columnIndex, e.AddedItems[0] });
			}
		}
	}
}
