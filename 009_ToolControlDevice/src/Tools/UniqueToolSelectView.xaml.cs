using System.Windows.Controls;

namespace ToolControlDevice.Tools
{
    public partial class UniqueToolSelectView : UserControl
    {
        public UniqueToolSelectView()
        {
            InitializeComponent();
        }
    }
}
