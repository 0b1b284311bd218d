using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// View for LockerSummaryDisplayVM (its DataTemplate is in App.xaml).
    /// </summary>
    public partial class LockerSummaryDisplayView : UserControl
    {
        public LockerSummaryDisplayView()
        {
            InitializeComponent();
        }
    }
}
