/*
 * Zero-based scan sources, shown through their own converter. RfIdeasBadgeReader is 0 and is
 * therefore the default value.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(UserScanSourcesEnumConverter))]
    public enum UserScanSources
    {
        RfIdeasBadgeReader = 0,
        BadgeReaderSecondary = 1,
        Keyboard = 2,
        Zebra = 3
    }//enum
}//namespace
