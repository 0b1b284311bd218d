/*
 * Loads the XAML-defined layout for a WPF user control, adding no further logic.
 */
using Common;

using System.Windows.Controls;




namespace ToolControlGUI.Tools
{
    public partial class ToolLocatorView : UserControl
    {
        public ToolLocatorView() => InitializeComponent();
    }


}
