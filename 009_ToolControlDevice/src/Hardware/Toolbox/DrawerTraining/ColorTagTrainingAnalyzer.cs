/*
 * Compares the color tags the cameras see in each trained pocket with the tags stored on the tools
 * in those pockets, and returns the pockets whose tag changed. AnalyzeColorTagsForChanges does all
 * reads inside one transaction scope. For each trained pocket signature it finds the current
 * signature with matching cameras and asks GetTagCandidateForPocketRegions for one dominant tag.
 * It pairs that tag with the pocket's current tool. The entries are then checked for duplicate and
 * invalid tags, paired where a tag moved between pockets, and checked for other tools already
 * holding the new tag, with failures thrown as ToolControlValidationException.
 */
using Database;
using Database.Getters;
using Database.Update;
using Database.Validators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public static class ColorTagTrainingAnalyzer
    {
        /// <summary>
        /// Validation exceptions raised while one pocket is analysed, such as a conflicting tag
        /// from GetTagCandidateForPocketRegions, are collected, so every pocket is checked before a
        /// single combined exception is thrown. When no pocket has a detected or stored tag, the
        /// empty list is returned.
        /// </summary>
        public static List<ColorTagChangeInfo> AnalyzeColorTagsForChanges(
            int drawerNumber,
            int deviceLocationId,
            List<TagRegionData>[] tagDetectionData,
            List<PocketSignatureFull> trainedPocketSignatures,
            System.Data.Common.DbConnection dbConnection,
            IUserDefinedFieldCacheProvider udfCache
            )
        {
            var validationErrors = new List<ValidationError>();
            var colorTagList = new List<ColorTagChangeInfo>();
            var swapTagsList = new List<ColorTagChangeInfo>();

            using (var scope = new TransactionScope())
            {
                // Enlisting the connection in the ambient transaction makes every getter below
                // read through it; the scope is only completed when no exception has been thrown.
                dbConnection.EnlistTransaction(Transaction.Current);

                var pocketSignaturesDb = new PocketSignaturesDb(dbConnection, deviceLocationId);
                var toolsDb = new ToolsDb(dbConnection, false);
                var toolGetter = new WcfToolGetter(dbConnection);
                var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
                var roiGetter = new WcfRoiGetter(dbConnection);

                // These signatures are loaded fresh for the drawer, and the trained ones passed in
                // are matched against them by camera IDs rather than used directly.
                List<PocketSignatureFull> currentPocketSignatures = pocketSignaturesDb.GetListForDrawer(drawerNumber).Select(ps => new PocketSignatureFull(ps, false)).ToList();

                foreach (var stalePocketSignature in trainedPocketSignatures)
                {
                    try
                    {
                        var freshPocketSignature = currentPocketSignatures.FirstOrDefault(fts => fts.Signature.CameraIdsMatch(stalePocketSignature.Signature));
                        // A trained pocket with no current counterpart is reported as invalid
                        // data, carrying the pocket ID from the trained signature.
                        if (freshPocketSignature == null)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidData,
                                ConditionLocations.ColorTagTraining, $"matching pocket signature not found, pocket ID = {stalePocketSignature.DataSignature.PocketID}"));
                        }

                        // Null when no region of this pocket yielded a dominant tag on any camera.
                        int? detectionSystemTagCandidate = GetTagCandidateForPocketRegions(freshPocketSignature.Signature.Regions, tagDetectionData);

                        var previousTool = toolGetter.GetByPocketId(freshPocketSignature.DataSignature.PocketID);
                        if (previousTool == null)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.InvalidData,
                                ConditionLocations.ColorTagTraining, $"previous tool not found, pocket ID = {freshPocketSignature.DataSignature.PocketID}"));
                        }

                        // Pockets with neither a detected tag nor a stored tag are skipped, since
                        // there is nothing to compare.
                        if (detectionSystemTagCandidate != null || previousTool.ColorTag != null)
                        {
                            colorTagList.Add(new ColorTagChangeInfo
                            (
                                freshPocketSignature.Signature.Regions.First().CameraRegionID, //arbitrary, what matters is drawerNumber and pocket number
                                previousTool.ColorTag,
                                detectionSystemTagCandidate,
                                roiGetter.GetByPocketId(freshPocketSignature.DataSignature.PocketID),
                                masterToolGetter.GetByPrimaryKey(previousTool.MasterToolID),
                                previousTool
                            ));
                        }
                    }
                    catch (ToolControlValidationException tvex)
                    {
                        validationErrors.AddRange(tvex.ValidationErrors);
                    }
                }

                if (validationErrors.Count > 0)
                {
                    throw new ToolControlValidationException(ConditionLocations.ColorTagTraining, validationErrors);
                }

                // Two pockets detected with the same tag give one Exists error per shared tag,
                // formatted in hex; for example, two pockets both reading 0x2F give the value
                // "2F".
                if (colorTagList.Count > 0)
                {
                    //should not happen, but worth checking
                    validationErrors.AddRange(colorTagList.Where(td => td.TagIs != null).
                        GroupBy(td => td.TagIs.Value).Where(g => g.Count() > 1).
                        Select(g => new ValidationError(-1, ValidationErrorTypes.Exists, FieldTypes.ColorTagId, g.Key.ToString("X"))));
                    if (validationErrors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocations.ColorTagTraining, validationErrors);
                    }

                    // Each detected tag value is then checked on its own, and all failures are
                    // gathered before throwing.
                    foreach (var newTag in colorTagList.Where(tc => tc.TagIs != null))
                    {
                        if (!WcfToolValidator.ValidateColorTagValueOnly(newTag.TagIs.Value, -1, out ValidationError valError))
                        {
                            validationErrors.Add(valError);
                        }
                    }
                    if (validationErrors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocations.ColorTagTraining, validationErrors);
                    }

                    // An entry that gained a tag is paired with the entry whose old tag equals
                    // that new tag, meaning the tag moved from one pocket to another.
                    // ExchangeForTagSwap is called on the entry that lost the tag.
                    foreach (var add in colorTagList.Where(td => td.TagAdded || td.TagUpdated).ToList()) //ToList for iteration
                    {
                        var marry = colorTagList.FirstOrDefault(td => td.TagWas == add.TagIs);
                        if (marry != null)
                        {
                            marry.ExchangeForTagSwap(add);
                        }
                    }

                    // Only entries still reporting a change after the pairing are kept, and this
                    // list is what the method returns.
                    swapTagsList = colorTagList.Where(td => !td.IsNoChanges).ToList();
                    foreach (var swapTag in swapTagsList)
                    {
                        if (swapTag.TagIs != null)
                        {
                            // A new tag already stored on some tool in the database must belong to
                            // a tool that can give it up, or the whole analysis fails.
                            int? toolId = toolsDb.GetToolIdFromColorTag(swapTag.TagIs.Value);
                            if (toolId != null)
                            {
                                var swapCandidate = toolGetter.GetByPrimaryKey(toolId.Value);
                                if (IsValidSwapCandidate(swapCandidate, swapTag.MasterTool.Id))
                                {
                                    Log.Write($"Tag swap candidate: {swapCandidate.LogInfo()}");
                                    swapTag.HasSwapCandidate = true;
                                }
                                else
                                {
                                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.Exists, FieldTypes.ColorTagId, swapTag.TagIs.Value.ToString("X"), "exists on another tool type"));
                                }
                            }
                        }
                    }

                    if (validationErrors.Count > 0)
                    {
                        throw new ToolControlValidationException(ConditionLocations.ColorTagTraining, validationErrors);
                    }
                }
                else
                {
                    Log.Write("No color tags detected");
                }

                // Reached only when every check passed; any throw above leaves the scope
                // uncompleted.
                scope.Complete();
            }
            return swapTagsList;
        }

        /// <summary>
        /// A tool may give up its tag only if it is active, sits in no pocket and has the same
        /// master tool as the pocket's tool.
        /// </summary>
        private static bool IsValidSwapCandidate(WcfTool swapCandidate, int targetMasterToolId)
        {
            return !swapCandidate.Deactivated && !swapCandidate.PocketID.HasValue && swapCandidate.MasterToolID == targetMasterToolId;
        }
        
        /// <summary>
        /// Looks at each pocket region on each camera and accepts a tag only when it clearly
        /// dominates that region. Accepted tags must agree across all regions and cameras. If two
        /// different codes are accepted, a MultipleTagRegions error listing both codes in hex is
        /// thrown.
        /// </summary>
        private static int? GetTagCandidateForPocketRegions(List<RegionSignature> pocketRegions, List<TagRegionData>[] tagDetectionData)
        {
            int? result = null;

            foreach (var region in pocketRegions)
            {
                for (int cameraIndex = 0; cameraIndex < tagDetectionData.Length; cameraIndex++)
                {
                    // Counts are consolidated per region and per camera, so the same tag seen by
                    // two cameras is judged separately for each camera, not summed.
                    var consolidatedTags = new List<TagCandidate>();
                    var cameraTagDetectionData = tagDetectionData[cameraIndex].FirstOrDefault(dt => dt.CameraRegionId == region.CameraRegionID);
                    if (cameraTagDetectionData != null)
                    {
                        // Candidates with a count of zero or less are ignored.
                        foreach (var reportedTag in cameraTagDetectionData.TagCandidates.Where(tagData => tagData.Count > 0))
                        {
                            var consolidatedTag = consolidatedTags.FirstOrDefault(tc => tc.Code == reportedTag.Code);
                            if (consolidatedTag != null)
                            {
                                // Repeated reports of the same code in one region add their counts
                                // together before the dominance test.
                                consolidatedTag.Count += reportedTag.Count;
                            }
                            else
                            {
                                consolidatedTags.Add(reportedTag);
                            }
                        }
                    }

                    if (consolidatedTags.Count > 0) //potentially multiple tags in same region
                    {
                        var sorted = consolidatedTags.OrderByDescending(tc => tc.Count).ToList();
                        // Counts of 50 or less are treated as too weak. For example, counts of 120
                        // and 50 accept the first tag (120 > 100). Counts of 120 and 70 reject
                        // both (120 is not > 140), and a single tag with count 40 is also
                        // rejected.
                        if (sorted[0].Count > 50)
                        {
                            //one tag should dominate 
                            if (sorted.Count == 1 || sorted[0].Count > sorted[1].Count * 2)
                            {
                                // The same code accepted from several regions or cameras is fine;
                                // only a different code is a conflict.
                                if (result != null && result != sorted[0].Code)
                                {
                                    throw new ToolControlValidationException(ConditionLocations.ColorTagTraining, new List<ValidationError>() { new ValidationError(-1, ValidationErrorTypes.MultipleTagRegions, FieldTypes.ColorTagId, $"{result:X} {sorted[0].Code:X}") });
                                }
                                result = sorted[0].Code;
                            }
                        }
                    }
                }
            }

            // Stays null when no region on any camera produced a dominant tag.
            return result;
        }
    }
}
