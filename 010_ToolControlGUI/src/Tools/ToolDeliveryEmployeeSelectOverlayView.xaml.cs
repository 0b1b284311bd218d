/*
 * WPF user control whose code-behind only loads the visual tree declared in its paired XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Interaction logic for ToolDeliveryEmployeeSelectOverlayView.xaml
    /// </summary>
    public partial class ToolDeliveryEmployeeSelectOverlayView : UserControl
    {
        public ToolDeliveryEmployeeSelectOverlayView()
        {
            // Builds the elements declared in the XAML; without this call the control renders
            // empty.
            InitializeComponent();
        }
    }
}
