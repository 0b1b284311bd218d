using System.Windows.Controls;

namespace ToolControlGUI.TechnicalSupport
{
    /// <summary>
    /// View of SupportContactInfoVM: how to reach technical support.
    /// </summary>
    public partial class SupportContactInfoView : UserControl
    {
        public SupportContactInfoView()
        {
            InitializeComponent();
        }
    }
}
