/*
 * Parses a tag detection payload. It starts with a 2-byte little-endian drawer number, followed by
 * 44-byte region records. Each record is a 4-byte region id and five pairs of 4-byte tag code and
 * count, and pairs with a count of 0 or less are dropped. A parse failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class TagDetectionRoiData
    {
        public int Drawer;
        public List<TagRegionData> TagData;
        public const int NUM_TAGS_REPORTED_PER_REGION = 5;
        /// <summary>
        /// 4 bytes of region id plus five pairs of 4 + 4 bytes, which is 44.
        /// </summary>
        private const int BYTES_PER_TAG_REGION = 44;

        public TagDetectionRoiData(byte[] payload)
        {
            try
            {
                // Integer division ignores a trailing partial record; for example, 94 bytes gives
                // 92 / 44 = 2 regions. A payload shorter than 2 bytes throws on the drawer read.
                int nRois = (payload.Length - 2) / BYTES_PER_TAG_REGION;
                int payloadIndex = 0;
                Drawer = (payload[payloadIndex++] + (payload[payloadIndex++] << 8));
                TagData = new List<TagRegionData>(nRois);
                for (int i = 0; i < nRois; i++)
                {
                    TagRegionData regionData = new TagRegionData();

                    // Little-endian 32-bit. A last byte of 0x80 or more sets the sign bit and
                    // gives a negative int.
                    regionData.CameraRegionId = payload[payloadIndex++]
                                                | (payload[payloadIndex++] << 8)
                                                | (payload[payloadIndex++] << 16)
                                                | (payload[payloadIndex++] << 24);

                    for (int j = 0; j < NUM_TAGS_REPORTED_PER_REGION; j++)
                    {
                        TagCandidate tag = new TagCandidate();
                        tag.Code = payload[payloadIndex++]
                                   | (payload[payloadIndex++] << 8)
                                   | (payload[payloadIndex++] << 16)
                                   | (payload[payloadIndex++] << 24);

                        tag.Count = payload[payloadIndex++]
                                    | (payload[payloadIndex++] << 8)
                                    | (payload[payloadIndex++] << 16)
                                    | (payload[payloadIndex++] << 24);

                        // Only positive counts are kept, so a negative count from the sign bit is
                        // dropped too.
                        if (tag.Count > 0)
                        {
                            regionData.TagCandidates.Add(tag);
                        }
                    }

                    TagData.Add(regionData);
                }
            }
            catch(Exception e)
            {
                Common.Log.Write(e);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }

    public class TagRegionData
    {
        public int CameraRegionId;
        public List<TagCandidate> TagCandidates;

        public TagRegionData()
        {
            TagCandidates = new List<TagCandidate>(TagDetectionRoiData.NUM_TAGS_REPORTED_PER_REGION);
        }

        public string LogInfoHex()
        {
            // Codes are shown in hex with their counts; code 0x1A2B with count 3 gives "1A2B/3".
            return string.Join("; ", TagCandidates.Where(tc => tc.Count > 0).Select(tc => $"{tc.Code:X}/{tc.Count}"));
        }
    }

    public class TagCandidate
    {
        public int Code;
        public int Count;
    }
}
