using System.Windows.Controls;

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
	}
}
