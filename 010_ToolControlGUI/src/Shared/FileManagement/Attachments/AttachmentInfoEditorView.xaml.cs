using System.Windows.Controls;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    public partial class AttachmentInfoEditorView : UserControl
    {
        public AttachmentInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
