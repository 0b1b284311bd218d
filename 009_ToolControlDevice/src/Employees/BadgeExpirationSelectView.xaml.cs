using System.Windows.Controls;

namespace ToolControlDevice.Employees
{
    public partial class BadgeExpirationSelectView : UserControl
    {
        public BadgeExpirationSelectView()
        {
            InitializeComponent();
        }
    }
}
