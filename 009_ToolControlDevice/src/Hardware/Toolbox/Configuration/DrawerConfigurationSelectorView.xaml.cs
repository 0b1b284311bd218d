/*
 * WPF code-behind for a user control whose layout and behavior come entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    /// <summary>
    /// Interaction logic for DrawerConfigurationSelectorView.xaml
    /// </summary>
    public partial class DrawerConfigurationSelectorView : UserControl
    {
        public DrawerConfigurationSelectorView()
        {
            // Loads and builds the XAML-declared elements; without it the view stays empty.
            InitializeComponent();
        }
    }
}
