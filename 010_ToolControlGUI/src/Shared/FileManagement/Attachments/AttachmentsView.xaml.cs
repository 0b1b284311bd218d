/*
 * WPF user control whose code-behind only builds the layout defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using SortDescriptionCollection = System.ComponentModel.SortDescriptionCollection;

namespace ToolControlGUI.Shared.FileManagement.Attachments {
    /// <summary>
    /// Interaction logic for AttachmentsView.xaml
    /// </summary>
    public partial class AttachmentsView : UserControl {
        public AttachmentsView() {
            // Loads the compiled markup; without this call the control stays empty.
            InitializeComponent();
        }
    }
}
