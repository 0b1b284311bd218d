namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// Legacy device parameters; a null value was not set on the legacy device.
    /// </summary>
    public class BoxParameters
    {
        public int? LockDelayCount { get; set; }
        public int? UnlockDelayCount { get; set; }
        public int? RfidReadTimeMilliSecs { get; set; }
    }
}
