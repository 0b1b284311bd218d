/*
 * Audio alert levels; the TypeConverter attribute assigns a localized enum converter.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(AudioAlertLocalizedEnumConverter))]
    public enum AudioAlertLevel
    {
        SinglePlay,
        LoggedIn,
        Continuous,
    }
}
