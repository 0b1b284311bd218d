/*
 * Code-behind for the kit template tool overlay; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public partial class KitTemplateToolOverlayView : UserControl
    {
        public KitTemplateToolOverlayView()
        {
            InitializeComponent();
        }
    }
}
