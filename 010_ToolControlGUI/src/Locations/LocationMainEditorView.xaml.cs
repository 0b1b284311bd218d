/*
 * Code-behind for the location main editor view; its constructor only loads the control's markup
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Locations {
    /// <summary>
    /// Interaction logic for LocationMainEditorView.xaml
    /// </summary>
    public partial class LocationMainEditorView : UserControl {
        public LocationMainEditorView() {
            InitializeComponent();
        }
    }
}
