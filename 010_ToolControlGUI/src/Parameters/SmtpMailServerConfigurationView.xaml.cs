using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of SmtpMailServerConfigurationVM: the mail server the service sends e-mail through.
    /// </summary>
    public partial class SmtpMailServerConfigurationView : UserControl
    {
        public SmtpMailServerConfigurationView()
        {
            InitializeComponent();
        }
    }
}
