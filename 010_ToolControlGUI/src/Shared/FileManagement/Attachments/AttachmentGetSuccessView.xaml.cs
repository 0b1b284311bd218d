using System.Windows.Controls;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    public partial class AttachmentGetSuccessView : UserControl
    {
        public AttachmentGetSuccessView()
        {
            InitializeComponent();
        }
    }
}
