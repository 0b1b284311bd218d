namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// One trained color of a region; Type is the ColorSignatureTypes number of the set it belongs
    /// to (absence, presence 1 to 3), Amount its percent of the region.
    /// </summary>
    public class Color
    {
        public int ToolRegionId { get; set; }
        public int Type { get; set; }
        public int? Hue { get; set; }
        public int? Saturation { get; set; }
        public int? Intensity { get; set; }
        public int? Amount { get; set; }
    }
}
