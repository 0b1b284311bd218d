/*
 * Describes one item's silhouette as an upper-left corner, a bounding size and run-coded rows. It
 * offers containment tests against another silhouette's rectangle, an exact-match test and
 * conversion to a WcfRoi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public class SilData
    {

        //These values are read directly from the file and will need to be manipulated when we export to the WCF reference panel
        public int Width = -1;
        public int Height = -1;

        public double PixelsPerPoint = 1.0;
        
        /// <summary>
        /// One list per row from Ulc.Y downward; each Strip's Offset is measured from Ulc.X.
        /// </summary>
        public List<List<Strip>> RunCodes;

        public XY Ulc;

        public string LogInfo()
        {
            return string.Format("<{0}, {1}> ({2} x {3}); ", Ulc.X, Ulc.Y, Width, Height);
        }

        public int CountPixels()
        {
            if (RunCodes == null) return 0;
            return RunCodes.Sum(rows => rows.Sum(strips => strips.Length));
        }

        public void ApplyAdjustment(XY adjustment)
        {
            Ulc.X += adjustment.X;
            Ulc.Y += adjustment.Y;
        }

        /// <summary>
        /// Strictly inside on all four sides, so sharing an edge fails. Example: bounds at X 0,
        /// width 10 accept X 1, width 8 (9 &lt; 10) but reject X 0.
        /// </summary>
        public bool IsRectangleCompletelyBoundByItemRectangle(SilData bounds)
        {
            return Ulc.X > bounds.Ulc.X && Ulc.X+Width < bounds.Ulc.X+bounds.Width &&
                Ulc.Y > bounds.Ulc.Y && Ulc.Y+Height < bounds.Ulc.Y + bounds.Height;
        }

        /// <summary>
        /// Edges are inclusive here, and horizontal extent comes from the strips rather than Width.
        /// A shape whose box overhangs the bounds but whose pixels stay inside still passes.
        /// </summary>
        public bool IsRunCodesWithinRectangle(SilData bounds)
        {
            int maxX, maxY;
            maxX = bounds.Ulc.X + bounds.Width - 1;
            maxY = bounds.Ulc.Y + bounds.Height - 1;
            if(Ulc.Y + Height - 1 > maxY || Ulc.Y < bounds.Ulc.Y)
            {
                return false;
            }
            foreach (List<Strip> row in this.RunCodes)
            {
                foreach (Strip strip in row)
                {
                    if(strip.Offset + strip.Length - 1 + Ulc.X > maxX || strip.Offset + Ulc.X < bounds.Ulc.X)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool IsMatch(SilData item)
        {
            return Ulc.X == item.Ulc.X && Ulc.Y == item.Ulc.Y && Height == item.Height && Width == item.Width
                && RunCodesMatch(item.RunCodes);
        }

        /// <summary>
        /// Scales by PixelsPerPoint, rounds half away from zero, then halves and truncates; e.g.
        /// Width 101 at 1.0 gives 101 / 2 = 50.5, stored as 50.
        /// </summary>
        public WcfRoi GetWcfRoi()
        {

            return new WcfRoi()
            {
                ID = -1 /*not used*/,
                Height = (int)(Math.Round(Height * PixelsPerPoint ,MidpointRounding.AwayFromZero)/2),
                Width = (int)(Math.Round(Width * PixelsPerPoint, MidpointRounding.AwayFromZero) / 2),
                X = (int)(Math.Round(Ulc.X * PixelsPerPoint, MidpointRounding.AwayFromZero) / 2),
                Y = (int)(Math.Round(Ulc.Y * PixelsPerPoint, MidpointRounding.AwayFromZero) / 2)
            };
        }

        /// <summary>
        /// Compares row by row and strip by strip in order, so the same pixels split into strips
        /// differently do not match.
        /// </summary>
        public bool RunCodesMatch(List<List<Strip>> item)
        {
            if (item.Count != RunCodes.Count) return false;
            for (int i = 0; i < RunCodes.Count; i++)
            {
                if (RunCodes[i].Count != item[i].Count) return false;
                for (int j = 0; j < RunCodes[i].Count; j++)
                {
                    if (RunCodes[i][j].Length != item[i][j].Length || RunCodes[i][j].Offset != item[i][j].Offset)
                        return false;
                }
            }
            return true;
        }
















    }
}
