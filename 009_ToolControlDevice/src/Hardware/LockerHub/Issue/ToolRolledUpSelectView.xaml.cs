using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    public partial class ToolRolledUpSelectView : UserControl
    {
        public ToolRolledUpSelectView()
        {
            InitializeComponent();
        }
    }
}
