/*
 * Loads the licence RTF from the application's resources into the text box, replacing all of its
 * content by selecting everything and loading over the selection, then puts focus on the name box.
 */
using System.Windows.Controls;
using System;
using System.IO;
using System.Windows;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Interaction logic for EulaDialogOverlayView.xaml
    /// </summary>
    public partial class EulaDialogOverlayView : UserControl
    {
        public EulaDialogOverlayView()
        {
            InitializeComponent();

            using (var stream = Application.GetResourceStream(new Uri("pack://application:,,,/ToolControlGUI;Component/Resources/EULA.rtf")).Stream)
            {
                EulaTextBox.SelectAll();
                EulaTextBox.Selection.Load(stream, DataFormats.Rtf);
            }

            NameTextBox.Focus();
        }
    }
}
