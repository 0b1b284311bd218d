/*
 * Shows a white strip image with the camera ROI's top and bottom rows marked red and the rows cut
 * in from them marked yellow. With no finder, no image is loaded, and Activate finishes at once
 * instead of showing the view.
 */
using System.Drawing;
using System.Linq;
using System.Windows;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripCorrectedVM : AbstractImageOverlayVM
    {
        private readonly WhiteStripCorrected mCorrected;

        public WhiteStripCorrectedVM(WhiteStripCorrected corrected, IDisplayManagerInfo info, string titleText = null)
            : base(GetTitleText(titleText, corrected), info)
        {
            mCorrected = corrected;

            if (mCorrected.Finder != null)
            {
                var imageData = CreateImageData();
                LoadImageSource(imageData, mCorrected.Finder.Resolution);
            }
        }

        private static string GetTitleText(string titleOverride, WhiteStripCorrected corrected) => 
            string.IsNullOrEmpty(titleOverride) ? $"{GUIStrings.Camera}: {corrected.Finder.CameraId} - {corrected.Finder.ApproximateFidSpacing} pixels / FID" : titleOverride;

        public override void Activate()
        {
            if(mCorrected.Finder == null)
            {
                OnFinished();
                return;
            }
            base.Activate();
        }

        private int[] CreateImageData()
        {
            // ToArray copies the pixels, so the indicator lines leave the finder's own image
            // untouched.
            var data = mCorrected.Finder.ImageData.ToArray();
            // ROI rows are in view space; subtracting the image origin Y turns them into image
            // rows, e.g. ROI top 40 with origin 30 marks image row 10.
            int viewRowOffset = mCorrected.Finder.CalImage.Origin.Y;
            data.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiTopRow - viewRowOffset, Color.Red);
            data.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiBottomRow - viewRowOffset, Color.Red);
            // Yellow lines are the cut-in limits: TopCutIn rows below the ROI top and BottomCutIn
            // rows above the ROI bottom.
            data.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiTopRow + mCorrected.TopCutIn - viewRowOffset, Color.Yellow);
            data.AddRowIndicator(mCorrected.Finder.Resolution, mCorrected.CameraRoiBottomRow - mCorrected.BottomCutIn - viewRowOffset, Color.Yellow);
            return data;
        }
    }
}
