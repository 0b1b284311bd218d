/*
 * Code-behind for the assigned master tools view of verifications; its constructor only loads the
 * layout defined in the matching XAML file.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Interaction logic for VerificationMasterToolsAssignedView.xaml
    /// </summary>
    public partial class VerificationMasterToolsAssignedView : UserControl
    {
        public VerificationMasterToolsAssignedView()
        {
            InitializeComponent();
        }
    }
}
