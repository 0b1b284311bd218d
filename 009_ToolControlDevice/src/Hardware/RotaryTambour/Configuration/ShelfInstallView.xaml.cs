/*
 * WPF user control code-behind whose visual content comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public partial class ShelfInstallView : UserControl
    {
        public ShelfInstallView()
        {
            // Builds the XAML-defined content.
            InitializeComponent();
        }
    }
}
