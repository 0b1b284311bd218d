/*
 * Turns per-pocket detection results into issue, wrong and confirmation flags, changing the
 * records in the given list in place. One static method makes several passes in a fixed order:
 * pallet results first force their child pockets to Absent, then Absent and Wrong pockets are
 * marked issued, then Present pockets with a color tag are checked against their expected tag, and
 * finally Present pockets without a tag are marked returned and checked for a missing tag. Later
 * passes read flags written by earlier ones, so reordering the passes changes the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.Toolbox
{
    public static class ToolDetectorIntermediateProcessor
    {
        public static void DetermineDetectionLevel2(List<ToolDetectData> pocketDataList)
        {
            foreach (var pallet in pocketDataList.Where(pd => pd.IsPallet).ToList())
            {
                // Because && binds tighter than ||, NoData counts only when the pallet is issued,
                // while Absent and Wrong count whatever its Issued flag is.
                if (pallet.DetectionResult.State == PocketStateDetection.DetectedState.Absent ||
                    pallet.DetectionResult.State == PocketStateDetection.DetectedState.Wrong ||
                    pallet.DetectionResult.State == PocketStateDetection.DetectedState.NoData && pallet.Issued)
                {
                    // Children are found by sharing the pallet's PalletParentId; forcing them to
                    // Absent before the next pass makes them pick up the issued flags there.
                    foreach (var pocket in pocketDataList.Where(pd => pd.PalletParentId == pallet.PalletParentId && !pd.IsPallet))
                    {
                        pocket.DetectionResult.State = PocketStateDetection.DetectedState.Absent;
                    }
                }
            }

            foreach (var pocket in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Absent))
            {
                // RequiresVerifyToIssue is set only when a pocket first becomes issued and its
                // master tool has an IssueVerify value; nothing in this method clears it.
                if (!pocket.Issued && pocket.ToolData.MasterTool.IssueVerify.HasValue)
                {
                    pocket.RequiresVerifyToIssue = true;
                }

                pocket.Issued = true;
                pocket.Wrong = false;
                pocket.Confirmed = true;
                pocket.RequiresVerifyToReturn = false;
                pocket.ManuallyConfirmed = false;
                pocket.OtherUserToolReConfirm = false;
            }
            
            foreach (var pocket in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Wrong))
            {
                if (!pocket.Issued && pocket.ToolData.MasterTool.IssueVerify.HasValue)
                {
                    pocket.RequiresVerifyToIssue = true;
                }

                pocket.Issued = true;
                pocket.Wrong = true;
                pocket.WrongCause = ToolDetectData.WrongToolCause.Detect;
                pocket.Confirmed = true;
                pocket.RequiresVerifyToReturn = false;
                pocket.ManuallyConfirmed = false;
                pocket.OtherUserToolReConfirm = false;
            }

            foreach (var presentStateDetectedWithTag in pocketDataList.Where(p => p.DetectionResult.ColorTag != null && p.DetectionResult.State == PocketStateDetection.DetectedState.Present))
            {
                // The detected tag equals the pocket's expected tag, so the tool counts as
                // returned to its own pocket.
                if (presentStateDetectedWithTag.DetectionResult.ColorTag == presentStateDetectedWithTag.ToolData.ToolInfo.ColorTag)
                {
                    if (presentStateDetectedWithTag.ToolData.MasterTool.ReturnVerify.HasValue && presentStateDetectedWithTag.Issued)
                    {
                        presentStateDetectedWithTag.RequiresVerifyToReturn = true;
                    }

                    presentStateDetectedWithTag.Issued = false;
                    presentStateDetectedWithTag.Wrong = false;
                    presentStateDetectedWithTag.Confirmed = true;
                    continue;
                }

                // This looks for a pocket of the same master tool that expects the detected tag.
                // For example, pocket A expects tag X but reads Y, and pocket B expects Y: if B
                // did not itself read Y, SwapPockets is called on A with B. If B did read Y, A
                // falls through to WrongTag. A cannot match itself, since its expected tag differs
                // from the one read.
                var correctToolData = pocketDataList.FirstOrDefault(p => p.ToolData.ToolInfo.ColorTag == presentStateDetectedWithTag.DetectionResult.ColorTag && p.ToolData.MasterTool.Id == presentStateDetectedWithTag.ToolData.MasterTool.Id);
                if (correctToolData != null && correctToolData.DetectionResult.ColorTag != presentStateDetectedWithTag.DetectionResult.ColorTag)
                {
                    presentStateDetectedWithTag.SwapPockets(correctToolData);
                    
                    // This Issued check runs after SwapPockets, so it reads the state left by that
                    // call.
                    if (presentStateDetectedWithTag.ToolData.MasterTool.ReturnVerify.HasValue && presentStateDetectedWithTag.Issued)
                    {
                        presentStateDetectedWithTag.RequiresVerifyToReturn = true;
                    }

                    presentStateDetectedWithTag.Issued = false;
                    presentStateDetectedWithTag.Wrong = false;
                    presentStateDetectedWithTag.Confirmed = true;
                    continue;
                }

                // No matching pocket was found, so a tool with an unexpected tag is treated as
                // wrong and still issued.
                presentStateDetectedWithTag.Confirmed = true;
                presentStateDetectedWithTag.Issued = true;
                presentStateDetectedWithTag.Wrong = true;
                presentStateDetectedWithTag.WrongCause = ToolDetectData.WrongToolCause.WrongTag;
            }

            foreach (var presentStateDetectedNoTag in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Present && p.DetectionResult.ColorTag == null))
            {
                // Confirmation is cleared only for a pocket that was issued, because an untagged
                // tool cannot be told apart from another tool of the same kind.
                if (presentStateDetectedNoTag.Issued)
                {
                    presentStateDetectedNoTag.Confirmed = false;
                    if (presentStateDetectedNoTag.ToolData.MasterTool.ReturnVerify.HasValue)
                    {
                        presentStateDetectedNoTag.RequiresVerifyToReturn = true;
                    }
                }

                presentStateDetectedNoTag.Issued = false;
                presentStateDetectedNoTag.Wrong = false;
            }

            // This covers only pockets that expect a tag. The previous pass has already set Issued
            // to false on every untagged Present pocket, so none of them can be picked as a
            // candidate below.
            foreach (var presentStateDetectedNoTag in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Present && p.DetectionResult.ColorTag == null && p.ToolData.ToolInfo.ColorTag != null))
            {
                if (!presentStateDetectedNoTag.ToolData.IsIssued && presentStateDetectedNoTag.DetectionResult.Partial)
                {
                    continue;
                }

                // The candidate is an issued pocket of the same master tool that expects no tag.
                var correctToolData = pocketDataList.FirstOrDefault(p => p.ToolData.MasterTool.Id == presentStateDetectedNoTag.ToolData.MasterTool.Id && p.Issued && p.ToolData.ToolInfo.ColorTag == null);

                if (correctToolData != null)
                {
                    presentStateDetectedNoTag.SwapPockets(correctToolData);
                    presentStateDetectedNoTag.Confirmed = false;
                }
                else
                {
                    // No candidate exists, so the tool is flagged as wrong because its tag is
                    // missing.
                    presentStateDetectedNoTag.Confirmed = true;
                    presentStateDetectedNoTag.Issued = true;
                    presentStateDetectedNoTag.Wrong = true;
                    presentStateDetectedNoTag.WrongCause = ToolDetectData.WrongToolCause.MissingTag;
                }
            }
        }
    }
}
