/*
 * Code-behind for a WPF user control; its constructor only builds the XAML-declared layout.
 */
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common;



namespace ToolControlGUI.Tools
{
    public partial class ToolLocateViewHiRes : UserControl
    {
        public ToolLocateViewHiRes() => InitializeComponent();
    }
}
