using System.Windows.Controls;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Interaction logic for SeatManagerView.xaml
    /// </summary>
    public partial class SeatManagerView : UserControl
    {
        public SeatManagerView()
        {
            // Loads the XAML content, an empty grid, so this view shows nothing.
            InitializeComponent();
        }
    }
}
