/*
 * Code-behind for a user control that only loads its XAML content and adds no behavior of its own.
 */
namespace ToolControlGUI.Shared {
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for BottomControlOverlayView.xaml
    /// </summary>
    public partial class BottomControlOverlayView : UserControl {
        public BottomControlOverlayView() {
            this.InitializeComponent();
        }
    }
}
