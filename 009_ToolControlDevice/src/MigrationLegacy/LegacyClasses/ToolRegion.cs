namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// One camera region of a pocket. CameraID is the region id the colors point at (Color.ToolRegionId);
    /// Camera is the 0-based camera number.
    /// </summary>
    public class ToolRegion
    {
        public int CameraID { get; set; }
        public int? Camera { get; set; }
        public int? PixelCount { get; set; }
        public int? PocketID { get; set; }

        public string LogInfo()
        {
            return $"{nameof(CameraID)}: {CameraID}; {nameof(Camera)}: {Camera}; {nameof(PixelCount)}: {PixelCount}; {nameof(PocketID)}: {PocketID}";
        }
    }
}
