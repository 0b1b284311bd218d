/*
 * WPF user control whose constructor only loads its XAML-defined visual layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.ScheduledReports;

public partial class ScheduledReportsControlView : UserControl
{
    public ScheduledReportsControlView()
    {
        InitializeComponent();
    }
}
