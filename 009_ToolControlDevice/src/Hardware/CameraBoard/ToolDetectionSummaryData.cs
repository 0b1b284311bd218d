/*
 * Holds one drawer's merged results, the signatures and tag regions from all cameras as filled by
 * ToolDetectAggregator; Drawer is set once at construction.
 */
using System.Collections.Generic;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class ToolDetectionSummaryData
    {
        public int Drawer { get;}
        public List<SignatureData> Signatures;
        public List<TagRegionData> TagData;

        public ToolDetectionSummaryData(int drawer)
        {
            Drawer = drawer;
            Signatures = new List<SignatureData>(512);
            TagData = new List<TagRegionData>();
        }
    }
}
