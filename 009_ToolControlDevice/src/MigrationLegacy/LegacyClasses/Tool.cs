namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A legacy tool; toolbox tools sit in the pocket PocketID, locker tools are known by Tag.
    /// </summary>
    public class Tool
    {
        public int? PocketID { get; set; }
        public string PartNumber { get; set; }
        public string ToolName { get; set; }
        public string UserDefined01 { get; set; }
        public string UserDefined02 { get; set; }
        public int? ColorTag { get; set; }
        public string Tag { get; set; }
    }
}
