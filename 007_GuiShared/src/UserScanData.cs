using ToolControlSystem.Enums;

namespace GuiShared
{
    /// <summary>
    /// Immutable record of one user scan as received from a reader or a UI element.
    /// </summary>
    public class UserScanData
    {
        public string ScanValue { get; }
        public UserScanSources ScanSource { get; }
        public bool RepeatedScan { get; }

        /// <summary>
        /// The Id of the source that identified the scan. This is only present for scans from a Ui element, not barcode readers
        /// or card readers.
        /// </summary>
        public int SourceId { get; }

        public UserScanData(string scanValue, UserScanSources scanSource, int sourceId = 0, bool repeatedScan = false)
        {
            ScanValue = scanValue;
            ScanSource = scanSource;
            RepeatedScan = repeatedScan;
            SourceId = sourceId;
        }

        /// <summary>
        /// Builds a log line; RFID values are replaced with "CENSORED" so card numbers never reach
        /// the log.
        /// </summary>
        public string LogInfo()
        {
            var value = ScanSource == UserScanSources.RfIdeasBadgeReader ? "CENSORED" : ScanValue;
            return $"Scan: {value} from {ScanSource} ({SourceId})";
        }
    }
}
