using System;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// View of the camera image overlays (registered in App.xaml). While the view model asks for a
    /// region (SupportsRoiSelect), a drag over the image hands the region, in image pixels, to
    /// SetSelectedRoi.
    /// </summary>
    public partial class CalibrationImageView : UserControl
    {
        private System.Windows.Point? mRoiStart;

        public CalibrationImageView()
        {
            InitializeComponent();
        }

        private void OnImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mRoiStart = (DataContext as AbstractImageOverlayVM)?.SupportsRoiSelect == true ? e.GetPosition(ImageDisplay) : (System.Windows.Point?)null;
        }

        /// <summary>
        /// The drag is scaled from the shown image to the image's resolution and kept inside it; an
        /// empty region is ignored.
        /// </summary>
        private void OnImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var start = mRoiStart;
            mRoiStart = null;
            if (!start.HasValue || !(DataContext is AbstractImageOverlayVM vm) || !vm.SupportsRoiSelect
                || ImageDisplay.ActualWidth <= 0 || ImageDisplay.ActualHeight <= 0)
            {
                return;
            }

            var end = e.GetPosition(ImageDisplay);
            var resolution = vm.ImageSourceResolution;
            double scaleX = resolution.Width / ImageDisplay.ActualWidth;
            double scaleY = resolution.Height / ImageDisplay.ActualHeight;
            int left = Clamp(Math.Min(start.Value.X, end.X) * scaleX, resolution.Width);
            int top = Clamp(Math.Min(start.Value.Y, end.Y) * scaleY, resolution.Height);
            int right = Clamp(Math.Max(start.Value.X, end.X) * scaleX, resolution.Width);
            int bottom = Clamp(Math.Max(start.Value.Y, end.Y) * scaleY, resolution.Height);
            if (right > left && bottom > top)
            {
                vm.SetSelectedRoi(new System.Drawing.Rectangle(left, top, right - left, bottom - top));
            }
        }

        private static int Clamp(double value, int max) => (int)Math.Max(0, Math.Min(max, Math.Round(value)));
    }
}
