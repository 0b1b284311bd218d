/*
 * WPF user control code-behind whose constructor loads the control's layout from its XAML markup.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    /// <summary>
    /// Interaction logic for ToolboxHeightSelectorView.xaml
    /// </summary>
    public partial class ToolboxHeightSelectorView : UserControl
    {
        public ToolboxHeightSelectorView()
        {
            // Builds the control's elements from the markup; without this call the control renders
            // empty.
            InitializeComponent();
        }
    }
}
