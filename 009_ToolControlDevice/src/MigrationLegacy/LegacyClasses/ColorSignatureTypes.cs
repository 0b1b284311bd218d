namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// The color sets a legacy region was trained with; the number is stored in Color.Type.
    /// </summary>
    public enum ColorSignatureTypes
    {
        Absence = 0,
        Presence = 1,
        Presence2 = 2,
        Presence3 = 3,
    }
}
