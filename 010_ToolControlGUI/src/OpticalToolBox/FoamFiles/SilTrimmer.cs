using ToolControlSystem;
using ToolControlSystem.Wcf;
using System.Linq;
using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public class SilTrimmer
    {
        public SilTrimmer()
        {
        }

        // return true if silhouettes was completely trimmed out

        public static bool TrimItemBehindFoamPointDepth(FoamFileItem foamItem, int trimLineFoampoints)
        {
            // Remove pixels from silhouette data structure that exceed the trim/back line
            int trimLineOffsetY = trimLineFoampoints - foamItem.Silhouette.Ulc.Y;
            // An item starting at or past the line is untouched.
            if (trimLineOffsetY > 0)
            {
                if (trimLineOffsetY < foamItem.Silhouette.Height)
                {
                    Common.Log.Write($"Removing {trimLineOffsetY} from silhouette {foamItem.PartNumber}: S-{foamItem.SNumber}, line {foamItem.LineNumber}");
                    // Adjust top left corner of silhouette to the value of the trim/back line
                    foamItem.Silhouette.Ulc.Y += trimLineOffsetY;
                    // Update tile height
                    foamItem.Silhouette.Height -= trimLineOffsetY;
                    // Reduce run code data by count of items removed that are below the back line value
                    foamItem.Silhouette.RunCodes.RemoveRange(0, trimLineOffsetY);
                }
                else
                {
                    // The silhouette is completely behind the trim/back line
                    foamItem.Silhouette.Height = 0;
                    foamItem.Silhouette.RunCodes.Clear();
                    return true;
                }
            }

            return false;
        }

        static public void TrimFoamItemsInBackOfDrawer(List<FoamFileItem> foamItems, int backLineFoamPoints)
        {
            // Remove the back of the drawer - if any items protrude into the back of the drw, they must be trimmed off
            List<FoamFileItem> ffiBehindBackline = new List<FoamFileItem>();
            foreach (FoamFileItem ffi in foamItems)
            {
                // Every item is trimmed in place, whether or not it is later removed.
                if (TrimItemBehindFoamPointDepth(ffi, backLineFoamPoints))
                {
                    ffiBehindBackline.Add(ffi);
                }

            }

            List<FoamFileItem> toolsBehindBackline = ffiBehindBackline.Where(i => i.IsToolType()).ToList();
            // A tool lying wholly behind the back line is an error for the whole set, reported
            // with every such tool listed. Other item types are silently dropped.
            if (toolsBehindBackline.Count > 0)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.SILHOUETTE_EXTENDS_BEYOND_DRAWER_BACK, ConditionLocations.FOAM_PLANNING_ENGINE, string.Join("\n",toolsBehindBackline.Select(i => $"{i.PartNumber}: S-{i.SNumber}, line {i.LineNumber}"))));
            }

            foreach (FoamFileItem nonTool in ffiBehindBackline.Where(i => !i.IsToolType()))
            {
                foamItems.Remove(nonTool);
            }
        }
    }
}
