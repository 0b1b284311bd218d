/*
 * WPF user control that builds its XAML content and swallows the Return key through a preview key
 * handler.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Locations.Profiles
{
    public partial class ProfileGrantingEditorView : UserControl
    {
        public ProfileGrantingEditorView()
        {
            InitializeComponent();
        }

        private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handling the tunneling preview event keeps Return from reaching the sender's own
                // KeyDown handling.
                e.Handled = true;
            }
        }
    }
}
