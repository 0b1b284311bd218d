using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class TextGetterView : UserControl
    {
        public TextGetterView()
        {
            InitializeComponent();
        }
    }
}
