/*
 * Holds the results of one RFID read as a list of tag entries, and renders them as fixed-width
 * text tables for logs and display. LogInfo prints one row per entry, LogInfoShortDisplay packs
 * the antenna, read count and RSSI into one narrow column, and LogInfoCombineTags groups rows by
 * tag so that each tag appears once. The width constants record the column sizes, but the format
 * strings repeat those numbers directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.RfidReaders
{
    public class RfidReadSet
    {
        public List<RfidTagReadInfo> ReadTagInfoList;
        private const int EPC_COL_SIZE = 24;
        private const int ANT_COL_SIZE = 7;
        private const int RD_CNT_COL_SIZE = 10;
        private const int RSSI_COL_SIZE = 6;
        private const int COMBINED_THREE_COL_SIZE = 11;

        /// <summary>
        /// ToList copies the sequence into a new list, so later changes to the source do not change
        /// this set.
        /// </summary>
        public RfidReadSet(IEnumerable<RfidTagReadInfo> tagInfo) => this.ReadTagInfoList = tagInfo.ToList();

        /// <summary>
        /// Builds entries from tag strings alone; the other fields come from the RfidTagReadInfo
        /// constructor that takes one string.
        /// </summary>
        public RfidReadSet(IEnumerable<string> testTags)
        {
            this.ReadTagInfoList = new List<RfidTagReadInfo>();
            foreach (string epc in testTags)
                this.ReadTagInfoList.Add(new RfidTagReadInfo(epc));
        }

        public string LogInfo()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // {0,24} right-aligns the value in 24 characters; longer values are not cut, so they
            // push the later columns out of line.
            stringBuilder.Append(string.Format("{0,24}\t", "EpcTag"));
            stringBuilder.Append(string.Format("{0,7}\t", "Antenna"));
            stringBuilder.Append(string.Format("{0,10}\t", "ReadCount"));
            stringBuilder.Append(string.Format("{0,6}\n", "Rssi"));
            foreach (RfidTagReadInfo readTagInfo in this.ReadTagInfoList)
            {
                stringBuilder.Append(string.Format("{0,24}\t", readTagInfo.EpcTag));
                stringBuilder.Append(string.Format("{0,7}\t", readTagInfo.Antenna));
                stringBuilder.Append(string.Format("{0,10}\t", readTagInfo.ReadCount));
                stringBuilder.Append(string.Format("{0,6}\n", readTagInfo.Rssi));
            }
            return stringBuilder.ToString();
        }

        public string LogInfoShortDisplay()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("{0,24} ", "EpcTag"));
            stringBuilder.Append(string.Format("{0,11}\n", "An/ # /Rssi"));
            foreach (RfidTagReadInfo readTagInfo in this.ReadTagInfoList)
            {
                stringBuilder.Append(string.Format("{0,24} ", readTagInfo.EpcTag));
                // The three values share one 11-character column: for example, antenna 2, count 15
                // and RSSI -60 give "2 / 15 /-60", which is exactly 11 characters.
                stringBuilder.Append(string.Format("{0,11}\n", string.Format("{0,1} /{1,3} /{2,3}", readTagInfo.Antenna, readTagInfo.ReadCount, readTagInfo.Rssi)));
            }
            return stringBuilder.ToString();
        }

        public string LogInfoCombineTags()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(string.Format("{0,24}\t", "EpcTag"));
            stringBuilder.Append(string.Format("{0,7}\t", "Antenna"));
            stringBuilder.Append(string.Format("{0,10}\t", "ReadCount"));
            stringBuilder.Append(string.Format("{0,6}\n", "Rssi"));
            // GroupBy keeps the order in which each tag first appears and the original order
            // inside each group, so rows for the same tag end up together.
            foreach (var tagGroup in this.ReadTagInfoList.GroupBy<RfidTagReadInfo, string>(t => t.EpcTag))
            {
                bool isFirstRow = true;
                foreach (RfidTagReadInfo readTagInfo in (IEnumerable<RfidTagReadInfo>)tagGroup)
                {
                    if (isFirstRow)
                    {
                        stringBuilder.Append(string.Format("{0,24}\t", readTagInfo.EpcTag));
                        isFirstRow = false;
                    }
                    else
                        stringBuilder.Append(string.Format("{0,24}\t", string.Empty));
                    stringBuilder.Append(string.Format("{0,7}\t", readTagInfo.Antenna));
                    stringBuilder.Append(string.Format("{0,10}\t", readTagInfo.ReadCount));
                    stringBuilder.Append(string.Format("{0,6}\n", readTagInfo.Rssi));
                }
            }
            return stringBuilder.ToString();
        }
    }
}
