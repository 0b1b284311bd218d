namespace ToolControlSystem.Enums
{
    //***************************************************************************
    /// <summary>
    /// NOTE: It is VERY, VERY important that the tag colors assigned here match
    /// the colors expected by the camera routines in the DLL they work with,
    /// GTSLib.dll.
    /// </summary>
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum TagColors
    {
        /// <summary>
        /// Starts at 1, so 0 is not a valid colour and a default-initialised field holds no colour;
        /// values must match what the camera library expects.
        /// </summary>
        Red     = 1,
        Yellow  = 2,
        Green   = 3,
        Cyan    = 4,
        Blue    = 5,
        Magenta = 6,
        Orange = 7,
    }
}
