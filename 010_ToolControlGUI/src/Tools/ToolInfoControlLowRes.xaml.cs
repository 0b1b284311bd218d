/*
 * Backs a WPF user control whose constructor does nothing but load the layout declared in its
 * paired XAML markup.
 */
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using Common;

namespace ToolControlGUI.Tools
{
    /// <summary>
    ///  Interaction logic for ToolInfoControlLowRes.xaml 
    /// </summary>
    public partial class ToolInfoControlLowRes : UserControl
    {
        public ToolInfoControlLowRes() => InitializeComponent();
    }
}
