using System.Windows.Controls;

namespace ToolControlGUI.Locations.Templates
{
    /// <summary>
    /// View of TemplateChildrenSelectorOverlayVM: pick the child locations a template creates.
    /// </summary>
    public partial class TemplateChildrenSelectorOverlayView : UserControl
    {
        public TemplateChildrenSelectorOverlayView()
        {
            InitializeComponent();
        }
    }
}
