using System.Windows.Controls;

namespace ToolControlGUI.CustomText
{
    /// <summary>
    /// View of CustomTextVM: a text field with its translations edited in an overlay.
    /// </summary>
    public partial class CustomTextView : UserControl
    {
        public CustomTextView()
        {
            InitializeComponent();
        }
    }
}
