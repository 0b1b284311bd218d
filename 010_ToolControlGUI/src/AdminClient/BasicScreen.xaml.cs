using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// View of an admin tab with a list of items and the details of the one selected
    /// (IBasicScreenNavigation).
    /// </summary>
    public partial class BasicScreen : UserControl
    {
        public BasicScreen()
        {
            InitializeComponent();
        }
    }
}
