/*
 * Code-behind that only loads the XAML layout for the group info editor.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Groups
{
    public partial class GroupInfoEditorView : UserControl
    {
        public GroupInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
