/*
 * Builds a boolean mask of a group of foam items over their shared bounding window, then slides it
 * across a tool score image to find where the group best lines up with a camera image. The
 * constructor sizes the window from all items but marks pixels only for silhouette, notch and
 * channel items. AlignSilMaskToImage calls FindMaskAdjustment repeatedly, each time searching a
 * small square of offsets around the adjustment reached so far. It returns the summed offset once
 * a pass moves little and the total stays bounded, and throws otherwise. A BackgroundWorker can
 * cancel either loop, which yields a zero offset.
 */
using ToolControlSystem.Enums;
using Common;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public class SilMask : AbstractImageArray
    {
        /// <summary>
        /// Message of the exception thrown when alignment does not settle within the allowed
        /// passes.
        /// </summary>
        public const string STD_ALIGN_EXCEPTION_MESSAGE = "no fit found";
        public Rectangle Window { get; }
        /// <summary>
        /// Row-major over Window with Window.Width entries per row; true where an included item
        /// covers the pixel.
        /// </summary>
        public bool[] Mask { get; }

        public override int Width { get { return Window.Width; } }
        public override int Height { get { return Window.Height; } }

        protected override int[] GetArgbPixels()
        {
            int[] ret = new int[Width*Height];
            for (int i = 0; i < this.Mask.Length; i++)
            {
                // Masked pixels become white RGB with alpha zero; the others are all-zero.
                ret[i] = (Mask[i]) ? 0x00ffffff : 0;
            }
            return ret;
        }

        /// <summary>
        /// The window bounds every item, including pallets, holes and errors that leave no mask
        /// pixels. Example: items at X 10 width 5 and X 20 width 3 give minX 10, maxX 22, width 13.
        /// An empty list makes Min throw.
        /// </summary>
        public SilMask(List<FoamFileItem> groupItems) : base(0, 0) 
        {
            int minX, maxX, minY, maxY;
            minX = groupItems.Min(i => i.Silhouette.Ulc.X);
            maxX = groupItems.Max(i => i.Silhouette.Ulc.X + i.Silhouette.Width - 1);
            minY = groupItems.Min(i => i.Silhouette.Ulc.Y);
            maxY = groupItems.Max(i => i.Silhouette.Ulc.Y + i.Silhouette.Height - 1);
            int width = maxX - minX + 1;
            int height = maxY - minY + 1;
            this.Window = new Rectangle(minX, minY, width, height);
            Mask = new bool[Window.Width * Window.Height];
            foreach (FoamFileItem item in groupItems.Where(i => IncludeItemInMask(i)))
            {
                AddItemToMask(item);
            }
        }

        public XY AlignSilMaskToImage(ImageHci imageHci, PixelHCI referenceScorePixel, BackgroundWorker bgw = null, int debugIdNumber = -1, int drawerNumber = -1)
        {
            // A pass counts as settled when it moves under 6 pixels on both axes. 75 is both the
            // margin given to ToolScoreImage and the starting offset, and 75 less the 15-pixel
            // per-pass scan is 60, the cap on total adjustment.
            double scanDistanceTotalTarget = 6;
            int initialOffsetScanDistanceEachDirection = 75;
            ToolScoreImage toolScore = new ToolScoreImage(imageHci, this.Window, 
                initialOffsetScanDistanceEachDirection, referenceScorePixel);

            // Only when both ids are supplied, the mask and score images are saved as bitmaps in
            // the drawer's training diagnostics folder, which is created if missing.
            if(debugIdNumber != -1 && drawerNumber != -1)
            {

                FileTypesLocator testLoc = new FileTypesLocator(new WcfFileTransferRequest()
                {
                    Type = FileTypes.DrawerTrainingDiagnostics,
                    TypeIndex = drawerNumber,
                    FileName = string.Format("Group {0} Mask.bmp", debugIdNumber)
                }, null, false);
                if (!Directory.Exists(testLoc.Directory))
                {
                    Directory.CreateDirectory(testLoc.Directory);
                }
                this.SaveAsBitmap(testLoc.FullPath);

                testLoc = new FileTypesLocator(new WcfFileTransferRequest()
                {
                    Type = FileTypes.DrawerTrainingDiagnostics,
                    TypeIndex = drawerNumber, 
                    FileName = string.Format("Group {0} Score.bmp", debugIdNumber)
                }, null, false);
                if (!Directory.Exists(testLoc.Directory))
                {
                    Directory.CreateDirectory(testLoc.Directory);
                }
                toolScore.SaveAsBitmap(testLoc.FullPath);
            }

            // The search starts at the margin offset on both axes; adjustments are accumulated
            // separately, so the returned value excludes this starting offset.
            var startingOffset = new XY(initialOffsetScanDistanceEachDirection, initialOffsetScanDistanceEachDirection);
            XY adjustments = new XY(0, 0);
            bool success = false;
            //Heuristic: done adjusting if all of the following meet the requirements
            // 1. x,y adjustments of the last pass are less than the target scan distance
            //     abs(x adjustment) < scanDistanceTotalTarget
            //     abs(y adjustment) < scanDistanceTotalTarget
            // 2. The total adjustment in either direction stays below 60
            //     max(abs(x adjustments), abs(y adjustments)) < 60

            // 
            //Resulting XY adjustment must be applied to tool center XY to get aligned results

            int repeatCount = 5; //only repeat 5 times, if not there is a bug
            while (repeatCount-- > 0 && !success)
            {
                XY adjustment = FindMaskAdjustment(toolScore, 15, new XY(startingOffset.X + adjustments.X,
                     startingOffset.Y + adjustments.Y), bgw);
                // Cancellation abandons progress and returns a zero offset instead of throwing.
                if (bgw?.CancellationPending == true)
                {
                    return new XY(0, 0);
                }
                adjustments.X += adjustment.X;
                adjustments.Y += adjustment.Y;

                
                int adjustAbsX = Math.Abs(adjustment.X);
                int adjustAbsY = Math.Abs(adjustment.Y);
                int totalAdjustments = Math.Max(Math.Abs(adjustments.X), Math.Abs(adjustments.Y));
                // Example: passes moving (12, -8) then (3, 2) total (15, -6); the second pass is
                // under 6 on both axes and 15 < 60, so alignment succeeds.
                if (adjustAbsX < scanDistanceTotalTarget
                    && adjustAbsY < scanDistanceTotalTarget
                    && totalAdjustments < 60)
                {
                    success = true;
                }

            }

            // Five passes that never meet the test throw with the standard message, including when
            // the total drifts to 60 or beyond.
            if (!success) throw new Exception(STD_ALIGN_EXCEPTION_MESSAGE);
            
            return adjustments;
        }

        /// <summary>
        /// Returns the offset in [-s, s) on each axis, relative to startingOffset, at which sampled
        /// positive score pixels under the mask have the highest mean score; (0, 0) if no offset
        /// scores above zero.
        /// </summary>
        private XY FindMaskAdjustment(ToolScoreImage toolScore, int scanDistanceEachDirection,
            XY startingOffset, BackgroundWorker bgw = null)
        {
            //New: Sample the masked item to only use pixels relative to this items' size
            int approxPixelSamples = 100;
            // Aims at about 100 samples per axis: width 250 gives skipX 3, width 99 gives 1.
            int skipX = Window.Width / approxPixelSamples + 1;
            int skipY = Window.Height / approxPixelSamples + 1;
            
            int x, y, pixelScore, maskedPixels, maskedPixelsScore, nonMaskedPixels;
            
            XY ret = new XY(0,0); //start with the best, beat it and adjust
            
            //First determine how many non zero score pixels lie bounded by the mask

            //offset is to the upper left corner of the mask location (not the center --> due to how .Coords() works)
            int yli = startingOffset.Y - scanDistanceEachDirection; //yli = y lower iteration
            int goodPixels = 0;
            int screenScoreOfGoodPixels = 0;
            int yIndex = yli * toolScore.Width;
            // A pre-pass over the whole searchable area (the window grown by the scan distance on
            // every side) totals the positive scores. Any non-positive pixel switches to sampling
            // every column, while skipY is left unchanged.
            for (y = yli; y < Window.Height + scanDistanceEachDirection + startingOffset.Y; y++)
            {
                int xIndex = yIndex + (startingOffset.X - scanDistanceEachDirection);
                for (x = startingOffset.X - scanDistanceEachDirection; x < Window.Width + scanDistanceEachDirection + startingOffset.X; x++)
                {
                    pixelScore = toolScore.ScoreArray[xIndex++]; 
                    if (pixelScore > 0)
                    {
                        screenScoreOfGoodPixels += pixelScore;
                        goodPixels++;
                    } else
                    {
                        //Speed optimization: if we have any bad pixels, no reason to skip columns
                        skipX = 1; 
                    }
                }
                yIndex += toolScore.Width;
            }

            // An area with no positive scores cannot be aligned, so this throws instead of
            // returning an offset.
            if (goodPixels == 0)
            {
                throw new Exception("No valid score pixels at initial mask location");
            }

            double bestScore = 0;
            for (int yAdj = -scanDistanceEachDirection; yAdj < scanDistanceEachDirection; yAdj++)
            {
                for (int xAdj = -scanDistanceEachDirection; xAdj < scanDistanceEachDirection; xAdj++)
                {
                    if (bgw?.CancellationPending == true)
                    {
                        return new XY(0, 0);
                    }

                    maskedPixels = 0;
                    maskedPixelsScore = 0;
                    nonMaskedPixels = 0;
                    int imgYOffset = yAdj + startingOffset.Y;
                    int imgXOffset = xAdj + startingOffset.X;

                    for (y = 0; y < Window.Height; y += skipY)
                    {
                        for (x = 0; x < Window.Width; x += skipX)
                        {
                            // ScoreArray is row-major with toolScore.Width per row, and the
                            // sample's image position is its mask position plus the trial offset.
                            int imageScore = toolScore.ScoreArray[(y + imgYOffset) * toolScore.Width + x + imgXOffset];
                            if (imageScore > 0)
                            {
                                // This counts every positive sample, whether or not the mask
                                // covers it.
                                nonMaskedPixels++;
                                if (Mask[y * Window.Width + x])
                                {
                                    maskedPixels++;
                                    maskedPixelsScore += imageScore;
                                }
                            }
                        }
                    }
                   
                    double score = 0, speierFactor = 0;
                    int edgeSpier = (nonMaskedPixels - maskedPixels);
                    int edgeSpierScore = (int)Math.Round(screenScoreOfGoodPixels * speierFactor);
                    if (maskedPixels > 0)
                    {
                        score = maskedPixelsScore / (double)maskedPixels;
                    }
                    if (edgeSpier > 0)
                    {
                        score -= edgeSpierScore / (double)edgeSpier;
                    }
                    
                    // Strict > keeps the first of equal scores, scanning rows top to bottom and
                    // columns left to right.
                    if (score > bestScore)
                    {
                        bestScore = score;
                        ret.X = xAdj;
                        ret.Y = yAdj;
                    }
                }
            }
            return ret;
        }




        /// <summary>
        /// Pallets, holes and errors widen the window but add no mask pixels, and an unlisted type
        /// throws.
        /// </summary>
        bool IncludeItemInMask(FoamFileItem item)
        {
            switch (item.Type)
            {
                case FoamObjectTypes.Pallet:
                case FoamObjectTypes.Hole:
                case FoamObjectTypes.Error:
                    return false;
                case FoamObjectTypes.Silhouette:
                case FoamObjectTypes.Notch:
                case FoamObjectTypes.Channel:
                    return true;
                default:
                    throw new NotImplementedException(string.Format("Type {0} not implemented", item.Type));
            }
        }


        /// <summary>
        /// Converts the item's upper-left corner to window coordinates, then marks each strip row
        /// by row. Example: window at (10, 20) with width 13 and an item at (12, 21) start at row
        /// index 13 and column 2, so the first strip begins at 15 plus its offset.
        /// </summary>
        void AddItemToMask(FoamFileItem item)
        {
            int xColumn = item.Silhouette.Ulc.X - this.Window.X;
            int maskIndex = (item.Silhouette.Ulc.Y - this.Window.Y) * this.Window.Width;
            foreach (List<Strip> py in item.Silhouette.RunCodes)
            {
                foreach (Strip strip in py)
                {
                    int xIndex = maskIndex + xColumn + strip.Offset;
                    for (int i = 0; i < strip.Length; i++)
                    {
                        Mask[xIndex++] = true;
                    }
                }
                maskIndex += this.Window.Width;
            }
        }

       
    }
}
