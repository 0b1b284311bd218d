using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// View of ImportSelectorVM: the spreadsheet importers and the diagnostic reports beside them.
    /// </summary>
    public partial class ImportSelectorView : UserControl
    {
        public ImportSelectorView()
        {
            InitializeComponent();
        }
    }
}
