/*
 * Keeps the outline rectangle visible on a scaled image by shifting the canvas translate transform
 * horizontally. Once the rectangle loads, changes to its Canvas.Left or Width trigger a new shift.
 * The handlers are removed on unload through the stored descriptors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Interaction logic for PickToolForPocketView.xaml
    /// </summary>
    public partial class PickToolForPocketView : UserControl
    {
        /// <summary>
        /// Serializes the adjustment when change notifications for position and width arrive.
        /// </summary>
        private readonly object mLockObject = new object();
        DependencyPropertyDescriptor mDescriptorLeft;
        DependencyPropertyDescriptor mDescriptorWidth;
        public PickToolForPocketView()
        {
            InitializeComponent();
        }

        private void OutlineRect_Loaded(object sender, RoutedEventArgs e)
        {
            mDescriptorLeft = DependencyPropertyDescriptor.FromProperty(Canvas.LeftProperty, typeof(Rectangle));
            mDescriptorLeft.AddValueChanged(sender, OnRectangleLocatingPropertyChanged);

            mDescriptorWidth = DependencyPropertyDescriptor.FromProperty(Rectangle.WidthProperty, typeof(Rectangle));
            mDescriptorWidth.AddValueChanged(sender, OnRectangleLocatingPropertyChanged);

            // Initial adjustment, so the rectangle is visible before any property change occurs.
            AdjustCanvasOffsetToKeepRoiInView();
        }

        private void OutlineRect_UnLoaded(object sender, RoutedEventArgs e)
        {
            mDescriptorLeft.RemoveValueChanged(sender, OnRectangleLocatingPropertyChanged);
            mDescriptorWidth.RemoveValueChanged(sender, OnRectangleLocatingPropertyChanged);
        }

        /// <summary>
        /// Since the underlying image is scaled to fit the border, with no in-place offset,
        /// the RoI rectangle can easily be offscreen.
        /// This will detect the current state, and adjust it to keep the RoI in view.
        /// </summary>
        private void AdjustCanvasOffsetToKeepRoiInView()
        {
            double widthRatio = ImageCanvas.ActualWidth / ImageBorder.ActualWidth;
            double heightRatio = ImageCanvas.ActualHeight / ImageBorder.ActualHeight;
            double translateOffset;
            // Only when the canvas is relatively wider than the border is a shift computed.
            // Otherwise the offset is reset to 0.
            if (widthRatio >= heightRatio)
            {
                double scaledWidth = ImageBorder.ActualWidth * heightRatio;            // scaled image width
                // The offset moves the rectangle's centre to the middle of the scaled width.
                // Example: canvas 2000x1000, border 500x500, so the scaled width is 1000. A
                // rectangle at left 1500 with width 100 gives 500 - 1550 = -1050.
                translateOffset = (double)(scaledWidth / 2d - ((double)mDescriptorLeft.GetValue(OutlineRect)
                    + (OutlineRect.Width / 2d)));
                // The offset is clamped to the range from scaledWidth - canvasWidth up to 0. In
                // the example the lower bound is -1000, so -1050 becomes -1000.
                if (translateOffset > 0)
                    translateOffset = 0;
                else if (translateOffset < scaledWidth - ImageCanvas.ActualWidth)
                    translateOffset = scaledWidth - ImageCanvas.ActualWidth;
                CanvasTranslateTransform.X = translateOffset;
            }
            else
                CanvasTranslateTransform.X = 0;
        }

        private void OnRectangleLocatingPropertyChanged(object sender, EventArgs e)
        {
            lock (mLockObject)
                AdjustCanvasOffsetToKeepRoiInView();
        }
    }
}
