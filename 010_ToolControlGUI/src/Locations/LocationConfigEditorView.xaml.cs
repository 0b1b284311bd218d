/*
 * WPF user control whose constructor loads the layout from its XAML markup.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations
{
    public partial class LocationConfigEditorView : UserControl
    {
        public LocationConfigEditorView()
        {
            InitializeComponent();
        }
    }
}
