using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// The column view the IColumnDisplayIndicatorBinding view models bind; it takes the inherited
    /// DataContext.
    /// </summary>
    public partial class ColumnDisplayIndicator : UserControl
    {
        public ColumnDisplayIndicator()
        {
            InitializeComponent();
        }
    }
}
