using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Dashboard {
  /// <summary>
  /// Interaction logic for BarChartWidgetView.xaml
  /// </summary>
  public partial class BarChartWidgetView : UserControl {
    public BarChartWidgetView() {
      // Loads the markup layout; without it the control shows no content.
      InitializeComponent();
    }
  }
}
