/*
 * Code-behind for a user control whose only job is to build the control's XAML-defined content in
 * its constructor.
 */
using System.Windows.Controls;

namespace ToolControlGUI.ServiceInterface
{
    /// <summary>
    /// Interaction logic for ServiceConfigurationView.xaml
    /// </summary>
    public partial class ServiceConfigurationView : UserControl
    {
        public ServiceConfigurationView()
        {
            InitializeComponent();
        }
    }
}
