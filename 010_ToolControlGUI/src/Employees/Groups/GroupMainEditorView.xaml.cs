/*
 * Code-behind for a group editor view; its constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Groups
{
    /// <summary>
    /// Interaction logic for GroupMainEditorView.xaml
    /// </summary>
    public partial class GroupMainEditorView : UserControl
    {
        public GroupMainEditorView() 
        {
            InitializeComponent();
        }
    }
}
