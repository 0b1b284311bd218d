using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of IssuedToolPastDueTimeVM: after how long an issued tool is past due.
    /// </summary>
    public partial class IssuedToolPastDueTimeView : UserControl
    {
        public IssuedToolPastDueTimeView()
        {
            InitializeComponent();
        }
    }
}
