using System.Windows.Controls;

namespace ToolControlGUI.TrackingBags
{
    public partial class TrackingBagsEditorView : UserControl
    {
        public TrackingBagsEditorView()
        {
            InitializeComponent();
        }
    }
}
