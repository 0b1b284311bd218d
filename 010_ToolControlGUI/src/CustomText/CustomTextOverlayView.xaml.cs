using System.Windows.Controls;

namespace ToolControlGUI.CustomText
{
    /// <summary>
    /// View of CustomTextOverlayVM: a custom text, localized or not, in every language.
    /// </summary>
    public partial class CustomTextOverlayView : UserControl
    {
        public CustomTextOverlayView()
        {
            InitializeComponent();
        }
    }
}
