/*
 * Code-behind for a WPF user control; its only code loads the layout defined in the paired XAML
 * markup.
 */
namespace ToolControlGUI.Locations.Favorites
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FavoritesEditorView.xaml.
    /// </summary>
    public partial class FavoritesEditorView : UserControl
    {
        #region Constructors

        public FavoritesEditorView()
        {
            // Loads the XAML markup; without this call the control shows no content and named
            // elements stay null.
            this.InitializeComponent();
        }

        #endregion Constructors
    }
}
