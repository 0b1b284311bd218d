using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// View for LogOutWarningVM (registered in App.xaml).
    /// </summary>
    public partial class LogOutWarningView : UserControl
    {
        public LogOutWarningView()
        {
            InitializeComponent();
        }
    }
}
