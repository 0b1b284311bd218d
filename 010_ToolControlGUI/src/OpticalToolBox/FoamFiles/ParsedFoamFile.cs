/*
 * Holds the items parsed from a foam file and renders them on demand into a flat ARGB pixel array
 * sized from the items' silhouettes. The array and its dimensions are cached together. Reading
 * Width, Height or the pixels renders once, and InvalidatePixels clears the cache so the next read
 * repaints with the current items, colours and PaintAllToolsSame. Validation checks tool items for
 * duplicate position numbers and pallets for consistent parent/child data. It records each problem
 * on the offending item through AssignCondition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public class ParsedFoamFile : AbstractImageArray
    {
        /// <summary>
        /// Default palette; a change shows only after InvalidatePixels, because the rendered array
        /// is reused until then.
        /// </summary>
        public Color FoamColor { get; set; } = Color.Blue;
        public Color BackingColor { get; set; } = Color.Yellow;
        public Color SilhouetteColor { get; set; } = Color.Black;
        public Color PalletColor { get; set; } = Color.Orange;
        public Color PalletChildColor { get; set; } = Color.Purple;


        public FoamFileInfo HeaderInfo;
        public List<FoamFileItem> FoamItems;
        /// <summary>
        /// Cached render, null when not yet drawn; ToImageArray sets it together with mWidth and
        /// mHeight, so those sizes are meaningful only while it is non-null.
        /// </summary>
        int[] mImagePixels = null;

        int mWidth = -1, mHeight = -1;

        /// <summary>
        /// The base dimensions are placeholders, since Width and Height are overridden below and
        /// come from the rendered items.
        /// </summary>
        public ParsedFoamFile() : base(-1, -1 ) { }

        public string GetSummaryString()
        {
            if (FoamItems == null) return "NULL foam items, cannot get summary string";
            if (FoamItems.Count == 0) return "Foam file contains no items";
            StringBuilder build = new StringBuilder("Foam file contains ");
            // Groups items by type, so the result reads like "Foam file contains 3 Silhouette, 1
            // Pallet, " including the trailing comma and space.
            var categories = (from x in FoamItems group x by x.Type).ToList();
            foreach(var category in categories)
            {
                build.Append(string.Format("{0} {1}, ", category.Count(), category.Key.ToString()));
            }
            return build.ToString();
        }

        public bool Validate()
        {
            // The && short-circuits: when duplicate position numbers are found, pallet checks are
            // skipped and no pallet conditions are assigned on that call.
            return ValidUniquePositions() && ValidPalletData();
        }

        /// <summary>
        /// Call after changing FoamItems, the colours or PaintAllToolsSame; otherwise Width, Height
        /// and the pixels keep describing the earlier render.
        /// </summary>
        public void InvalidatePixels()
        {
            mImagePixels = null;
            mHeight = -1;
            mWidth = -1;
        }


        protected override int[] GetArgbPixels()
        {
            if (mImagePixels == null)
            {
                mImagePixels = ToImageArray();
            }
            return mImagePixels;
        }

        public override int Width
        {
            get
            {
                // The size is only known after rendering, so reading it forces a render when
                // nothing is cached.
                if(mImagePixels == null)
                {
                    mImagePixels = ToImageArray();
                }
                return mWidth;
            }
        }


        public override int Height
        {
            get
            {
                if(mImagePixels == null)
                {
                    mImagePixels = ToImageArray();
                }
                return mHeight;
            }
        }

        /// <summary>
        /// When true, every tool item without its own override is painted in SilhouetteColor,
        /// ignoring the pallet and pallet-child colours.
        /// </summary>
        public bool PaintAllToolsSame { get; set; }
        

        private int[] ToImageArray()
        {
            if(FoamItems == null || FoamItems.Count == 0)
            {
                // With no items, a 256-entry array is returned and the size is set to 16 x 16.
                mWidth = 16;
                mHeight = 16;
                return new int[256]; //assume 16 x 16
            }
            int leftX = FoamItems.Min(fi => fi.Silhouette.Ulc.X);
            int maxX = FoamItems.Max(fi => fi.Silhouette.Ulc.X + fi.Silhouette.Width) + leftX;
            
            // Height runs from row 0 to the lowest silhouette bottom edge with no top margin
            // trimmed, so items are drawn at their file Y coordinates.
            int maxY = FoamItems.Max(fi => fi.Silhouette.Ulc.Y + fi.Silhouette.Height);

            mWidth = maxX;
            mHeight = maxY;
            int[] ret = new int[maxX * maxY];
#pragma warning disable IDE0059 // Value assigned is not used
            int argbStartingColor;
            int argbHoleColor;
            int argbSilhouetteColor;
            int argbPalletColor;
            int argbPalletChildColor;
#pragma warning restore IDE0059 // Value assigned is not used
            argbStartingColor = this.FoamColor.ToArgb();
            argbHoleColor = BackingColor.ToArgb();
            argbPalletColor = this.PalletColor.ToArgb();
            argbSilhouetteColor = this.SilhouetteColor.ToArgb();
            argbPalletChildColor = this.PalletChildColor.ToArgb();

            // Everything starts as foam colour, which items then overwrite.
            for (int i = 0;i < ret.Length; i++)
            {
                ret[i] = argbStartingColor;
            }

            // Non-tool items are painted first in BackingColor and tool items afterwards, so tools
            // win where they overlap; within each pass later items overwrite earlier ones.
            foreach (FoamFileItem item in FoamItems.Where(fi => !fi.IsToolType()))
            {
                PaintItemIntoImageArray(ret, item.Silhouette, maxX, argbHoleColor);
            }
            foreach (FoamFileItem item in FoamItems.Where(fi => fi.IsToolType()))
            {
                int colorToUse;
                // Colour precedence: per-item override, then PaintAllToolsSame, then pallet, then
                // pallet child (any item with a parent number), then the plain silhouette colour.
                if(item.ArbgPaintOverride != null)
                {
                    colorToUse = item.ArbgPaintOverride.Value;
                }else if (PaintAllToolsSame)
                {
                    colorToUse = argbSilhouetteColor;
                }else if (item.Type == FoamObjectTypes.Pallet)
                {
                    colorToUse = argbPalletColor;
                }else if (item.ParentSNumber != null)
                {
                    colorToUse = argbPalletChildColor;
                }else
                {
                    colorToUse = argbSilhouetteColor;
                }
            
                PaintItemIntoImageArray(ret, item.Silhouette, maxX, colorToUse);
            }

            return ret;
        }


        /// <summary>
        /// Draws a run-coded silhouette into a row-major array of the given width: each RunCodes
        /// entry is one row from Ulc.Y down, and each strip fills Length pixels starting Offset
        /// pixels right of Ulc.X.
        /// </summary>
        void PaintItemIntoImageArray(int[] imageArray, SilData sil, int widthImageArray, int colorARGB)
        {
            int imageArrayStartingIndex = sil.Ulc.Y * widthImageArray + sil.Ulc.X;
            foreach (List<Strip> py in sil.RunCodes)
            {
                // Rows with a negative start index lie above the image and are skipped, but the
                // index still advances. Example: Ulc (5, -2) at width 100 starts at -195, skips
                // two rows and paints the third from index 5.
                if(imageArrayStartingIndex >= 0)
                {
                    foreach (Strip strip in py)
                    {
                        int xIndex = imageArrayStartingIndex + strip.Offset;
                        for (int i = 0; i < strip.Length; i++)
                        {
                            imageArray[xIndex++] = colorARGB;
                        }
                    }
                }
                imageArrayStartingIndex += widthImageArray;
            }
        }


        

        bool ValidUniquePositions()
        {
            bool isValid = true;
            // Only tool items take part. Every item sharing a repeated S-number is flagged, not
            // just the later ones, and the extra info lists all their part numbers.
            var allSNumbersDuplicated = from fi in FoamItems.Where(fi => fi.IsToolType())
                                        group fi by fi.SNumber into g
                                        where g.Count() > 1
                                        select g;
            foreach (var group in allSNumbersDuplicated)
            {
                string extraInfo = String.Format("S-{0} {1}: {2}", group.Key, GUIStrings.NotUnique,
                    string.Join(",", (from g in @group select g.PartNumber)));
                isValid = false;
                foreach(var item in group)
                {
                    item.AssignCondition(FoamFileParseConditionTypes.DuplicatePositionCode,
                        item.LineNumber, extraInfo, null);
                }
            }
            return isValid;
        }

       

        bool ValidPalletData()
        {
            bool isValid = true;
            IEnumerable<FoamFileItem> Pallets = FoamItems.Where(i => i.Type == FoamObjectTypes.Pallet);
            IEnumerable<FoamFileItem> all = FoamItems.Where(i => i.Type == FoamObjectTypes.Silhouette);
            IEnumerable<FoamFileItem> allChildren = all.Where(i => i.ParentSNumber != null);
            // A child is any Silhouette item with a parent number; it is flagged when no Pallet
            // item carries that S-number.
            foreach (FoamFileItem child in allChildren)
            {
                if (!FoamItems.Any(i => i.SNumber == child.ParentSNumber && i.Type == FoamObjectTypes.Pallet))
                {
                    isValid = false;
                    child.AssignCondition(FoamFileParseConditionTypes.ParentIdNotAPallet, child.LineNumber, string.Empty, null);
                }
            }
            foreach (FoamFileItem pallet in Pallets)
            {
                // Children are matched here by parent number whatever their item type; a pallet
                // with none is flagged.
                IEnumerable<FoamFileItem> children = FoamItems.Where(i => i.ParentSNumber != null && i.ParentSNumber.Value == pallet.SNumber);
                if(children.Count() == 0)
                {
                    isValid = false;
                    pallet.AssignCondition(FoamFileParseConditionTypes.PalletContainsNoChildren, pallet.LineNumber, string.Empty, null);
                }
                foreach (FoamFileItem child in children)
                {
                    // A child passes if its rectangle lies strictly inside the pallet's, or if
                    // every run-code strip lies within the pallet's edges inclusive.
                    if (!child.Silhouette.IsRectangleCompletelyBoundByItemRectangle(pallet.Silhouette)
                        && !child.Silhouette.IsRunCodesWithinRectangle(pallet.Silhouette))
                    {
                        isValid = false;
                    }
                    

                }

                //Ensure no other silhouette bounds the pallet
                foreach (FoamFileItem silhouetteNotBelongingToThisPallet 
                    in all.Where(x => x.ParentSNumber == null || x.ParentSNumber.Value != pallet.SNumber))
                {
                    // Fails validation when a silhouette not parented to this pallet has a
                    // rectangle lying strictly inside the pallet's rectangle.
                    if(silhouetteNotBelongingToThisPallet.Silhouette.IsRectangleCompletelyBoundByItemRectangle(pallet.Silhouette))
                    {
                        isValid = false;
                    }
                }
            }
            return isValid;
        }

    }
}
