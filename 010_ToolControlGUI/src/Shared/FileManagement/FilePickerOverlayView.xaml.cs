using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ToolControlGUI.Shared.FileManagement
{
    /// <summary>
    /// Shows the open or save file dialog once the overlay is on screen, and hands the picked file
    /// (or files; null when cancelled) to the view model.
    /// </summary>
    public partial class FilePickerOverlayView : UserControl
    {
        private bool mShown;

        public FilePickerOverlayView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (mShown || !(DataContext is FilePickerOverlayVM vm))
            {
                return;
            }

            mShown = true;
            Dispatcher.BeginInvoke(new Action(() => ShowDialog(vm)));
        }

        private void ShowDialog(FilePickerOverlayVM vm)
        {
            var owner = Window.GetWindow(this);
            if (vm.ModeIsOpen)
            {
                var dialog = new OpenFileDialog { Title = vm.DialogTitle, FileName = vm.DefaultFileName ?? string.Empty, Multiselect = vm.SupportsMultiSelect };
                bool picked = dialog.ShowDialog(owner) == true;
                if (vm.SupportsMultiSelect)
                {
                    vm.PickMultiFiles(picked ? dialog.FileNames : null);
                }
                else
                {
                    vm.PickFile(picked ? dialog.FileName : null);
                }
            }
            else
            {
                var dialog = new SaveFileDialog { Title = vm.DialogTitle, FileName = vm.DefaultFileName ?? string.Empty };
                vm.PickFile(dialog.ShowDialog(owner) == true ? dialog.FileName : null);
            }
        }
    }
}
