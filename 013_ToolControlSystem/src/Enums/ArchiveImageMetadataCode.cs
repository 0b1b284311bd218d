/*
 * Numeric codes and value-type identifiers for image metadata entries, all with explicit values.
 */
namespace ToolControlSystem.Enums
{
    public enum ArchiveImageMetadataTypes
    {
        AsciiStringZeroTerm = 2,
        Long = 1,
    }
    public enum ArchiveImageMetadataCodes
    {
        ImageFidsPerPixelDouble = 2,
        ImageTitle = 270,
        ImageFidsPerPixelString = 37510,
    }
}
