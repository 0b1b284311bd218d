/*
 * Records how one pocket's colour tag differs between a previous value (TagWas) and a current
 * value (TagIs), together with the pocket's region, tool and master tool data. The change kind is
 * derived from the two nullable tags. Two records can trade their current tag, tool and ROI when a
 * swap is resolved. LogInfo formats the record as one log line.
 */
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public class ColorTagChangeInfo
    {
        public int CameraRegionId;
        public WcfRoi PocketRoi;
        public WcfMasterTool MasterTool;
        public WcfTool ToolInfo;
        /// <summary>
        /// A tag that existed before and is now null counts as removed; for example TagWas 5 and
        /// TagIs null gives true.
        /// </summary>
        public bool TagRemoved { get => TagWas != null && TagIs == null;}
        public bool TagAdded { get => TagIs != null && TagWas == null;}
        /// <summary>
        /// This is true only when both tags are present and the values differ, so 5 → 7 is an
        /// update and 5 → null is not.
        /// </summary>
        public bool TagUpdated { get => TagIs!=null && TagWas != null && TagIs != TagWas;}
        /// <summary>
        /// A null tag is treated as -1 here, so two null tags also count as no change, and null →
        /// -1 would count as no change too.
        /// </summary>
        public bool IsNoChanges { get => TagIs.GetValueOrDefault(-1) == TagWas.GetValueOrDefault(-1);}
        public bool HasSwapCandidate { get; set; }
        public int? TagWas;
        public int? TagIs;
        public ColorTagChangeUserOptions UserSelectedOption;

        public ColorTagChangeInfo(int cameraRegionId, int? tagWas, int? tagIs, WcfRoi pocketRoi, WcfMasterTool masterTool, WcfTool toolInfo)
        {
            CameraRegionId = cameraRegionId;
            TagIs = tagIs;
            TagWas = tagWas;
            PocketRoi = pocketRoi;
            MasterTool = masterTool;
            ToolInfo = toolInfo;
        }

        /// <summary>
        /// The current tag, tool info and pocket ROI are exchanged with swapTarget. TagWas,
        /// CameraRegionId, MasterTool, HasSwapCandidate and UserSelectedOption stay with each
        /// record.
        /// </summary>
        public void ExchangeForTagSwap(ColorTagChangeInfo swapTarget)
        {
            var originalTagIs = swapTarget.TagIs;
            swapTarget.TagIs = TagIs;
            TagIs = originalTagIs;

            var originalToolInfo = swapTarget.ToolInfo;
            swapTarget.ToolInfo = ToolInfo;
            ToolInfo = originalToolInfo;

            var originalPocketRoi = swapTarget.PocketRoi;
            swapTarget.PocketRoi = PocketRoi;
            PocketRoi = originalPocketRoi;
        }

        public string LogInfo()
        {
            // Tags are printed in hex, and a null tag prints as empty. ToolInfo and MasterTool are
            // dereferenced here, so both must be set before logging.
            return $"ColorTagChange: {TagWas:X} => {TagIs:X} HasSwap:{HasSwapCandidate} Option: {UserSelectedOption} " +
                $"ToolID: {ToolInfo.ID} CamRegionID: {CameraRegionId}, PN: {MasterTool.PartNumber} DESC: {MasterTool.Description}";
        }
    }
}
