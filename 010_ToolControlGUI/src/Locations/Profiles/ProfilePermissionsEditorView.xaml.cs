/*
 * WPF user control whose code-behind loads its markup and swallows Return presses reaching its
 * preview key handler.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Locations.Profiles;

public partial class ProfilePermissionsEditorView : UserControl
{
    public ProfilePermissionsEditorView()  => InitializeComponent();

    private void OnDataGridPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            // Marking Handled during preview stops Return reaching the target element's own key
            // handling.
            e.Handled = true;
        }
    }
}
