using System.Windows.Controls;

namespace ToolControlDevice.Tools
{
    public partial class AbstractToolDisplayRollupSelectView : UserControl
    {
        public AbstractToolDisplayRollupSelectView()
        {
            InitializeComponent();
        }
    }
}
