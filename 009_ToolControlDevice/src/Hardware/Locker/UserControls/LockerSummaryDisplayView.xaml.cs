using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// View for LockerSummaryDisplayVM (needs a DataTemplate entry in App.xaml).
    /// </summary>
    public partial class LockerSummaryDisplayView : UserControl
    {
        public LockerSummaryDisplayView()
        {
            InitializeComponent();
        }
    }
}
