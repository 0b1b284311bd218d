using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Common;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Fits a parsed foam file onto the trained drawer image and moves its items (in foam points)
    /// to where the image shows them. The foam is trimmed at the back line first, then matched as
    /// one mask: the pockets (silhouettes, notches, channels) scaled to image pixels are slid over
    /// the image until they cover the pixels least like the dominant foam colour. Throws
    /// FoamAlignmentException when no fit is found.
    /// </summary>
    [DesignerCategory("Code")]
    public class Aligner : BackgroundWorker
    {
        // Any hue, so the reference is the most common colour of the image: the top foam layer.
        private const double REFERENCE_HUE = 0.5;
        private const double REFERENCE_HUE_WIDTH_EACH_DIRECTION = 0.49;

        private readonly ParsedFoamFile mParsedFile;
        private readonly Bitmap mDrawerImage;
        private readonly double mFidSpacingPixels;
        private readonly int mDrawerNumber;

        public Aligner(ParsedFoamFile parsedFile, Bitmap drawerImage, double fidSpacingPixels, int drawerNumber)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            mParsedFile = parsedFile;
            mDrawerImage = drawerImage;
            mFidSpacingPixels = fidSpacingPixels;
            mDrawerNumber = drawerNumber;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            double pixelsPerFoamPoint = SilStretcher.GetPixelsPerFoamPoint(mFidSpacingPixels);

            SilTrimmer.TrimFoamItemsInBackOfDrawer(mParsedFile.FoamItems, FoamConstants.BACK_LINE_FOAM_POINTS);

            ReportProgress(0, $"{GUIStrings.Drawer} {mDrawerNumber}: {GUIStrings.FoamFile} ▶ {GUIStrings.Drawer}");

            // Long tools may reach past the imaged drawer, and error entries have no place; both
            // are left out of the mask but move with the rest.
            var maskItems = mParsedFile.FoamItems
                .Where(fi => fi.Type != FoamObjectTypes.Error && fi.Type != FoamObjectTypes.LongTool && fi.Silhouette.Height > 0)
                .Select(fi => new FoamFileItem { Type = fi.Type, Silhouette = SilStretcher.StretchSilByScaleFactor(fi.Silhouette, pixelsPerFoamPoint) })
                .ToList();
            var mask = new SilMask(maskItems);

            var imageHci = new ImageHci(mDrawerImage);
            var referencePixel = imageHci.GetAverageScorePixel(REFERENCE_HUE, REFERENCE_HUE_WIDTH_EACH_DIRECTION);

            XY adjustmentPixels;
            try
            {
                adjustmentPixels = mask.AlignSilMaskToImage(imageHci, referencePixel, this);
            }
            catch (Exception ex) when (ex.Message == SilMask.STD_ALIGN_EXCEPTION_MESSAGE)
            {
                throw new FoamAlignmentException(mask, mDrawerImage, mask.Window);
            }

            if (CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            var adjustment = new XY(
                (int)Math.Round(adjustmentPixels.X / pixelsPerFoamPoint, MidpointRounding.AwayFromZero),
                (int)Math.Round(adjustmentPixels.Y / pixelsPerFoamPoint, MidpointRounding.AwayFromZero));
            Log.Write($"Drawer {mDrawerNumber} foam aligned by {adjustmentPixels.X},{adjustmentPixels.Y} pixels = {adjustment.X},{adjustment.Y} foam points");

            mParsedFile.FoamItems.ForEach(fi => fi.Silhouette.ApplyAdjustment(adjustment));
            mParsedFile.InvalidatePixels();
        }
    }
}
