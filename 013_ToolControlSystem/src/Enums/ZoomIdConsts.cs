using ToolControlSystem.Enums;

namespace ToolControlSystem.Enums
{
    //***********************************************************************
    /// <summary>
    /// 23 DEC 2019 - Created to remove circular locations of these consts
    /// - C_TAG constants from globals.h observed circularly dependent in C,
    ///   but were enum dependent on C# side
    /// 
    /// V9.1.0.0 changes
    /// - ZOOM_ID_MAX_COLORS changes to ZOOM_ID_NUM_INTERNAL_COLORS - moved camera update constants to camera-level
    ///   1) C_TAG_MAX_COLORS removed and changed to C_TAG_NUM_INTERNAL_COLORS (7)
    ///   2) C_TAG_NUM_DISTINCT_COLORS (6) added
    ///   3) C_TAG_NUM_COLOR_BINS_CAMERA (18) moved from zprj camera updates
    ///   4) COLOR_BIN_HI_SIDE_IGNORE_VALUE_CAMERA (50) moved from zprj camera updates
    ///   5) COLOR_BIN_LO_SIDE_IGNORE_VALUE_CAMERA (0) moved from zprj camera updates
    /// </summary>
    //***********************************************************************
    public static class ZoomIdConsts
    {
        #region zprj vars moved here

        /// <summary>
        /// Start and stop colours must differ, since they mark the two ends of a tag.
        /// </summary>
        public const TagColors ZOOM_ID_START_COLOR = TagColors.Cyan;
        public const TagColors ZOOM_ID_STOP_COLOR = TagColors.Green;

        /// <summary>
        /// One more than NUM_DISTINCT_COLORS, covering the six tag colours plus an unknown colour.
        /// </summary>
        public const int ZOOM_ID_NUM_INTERNAL_COLORS = 7; // (Red+1 COLOR_UNKNOWN in addition to the original 6 below)
        public const int NUM_DISTINCT_COLORS = 6; // (determined by NUM_KNOWN_COLORS in ZoomId.h)

        /// <summary>
        /// 18 bins across the hue range.
        /// </summary>
        public const int NUM_COLOR_BINS_CAMERA = 18;
        public const int MIN_COLOR_BIN_WIDTH = 4;

        /// <summary>
        /// Hue is on a 0-252 scale rather than 0-360, at 0.7 per degree: 60 degrees maps to 42, 120
        /// to 84.
        /// </summary>
        public const int HUE_DEGREES_60 = 42;     // 42 - Red Bin - ~Yellow Bin
        public const int HUE_DEGREES_120 = 84;    // 84 - ~Yellow Bin - ~Cyan Bin
        public const int HUE_DEGREES_240 = 168;   // 168 - ~Cyan Bin - ~Blue Bin
        /// <summary>
        /// 360 degrees maps to 252; hue values above this fall in the invalid bin.
        /// </summary>
        public const int HUE_DEGREES_360 = 252;   // 252 - ~Blue Bin - Invalid Bin

        // COLOR_BIN_HI_SIDE_IGNORE_VALUE_CAMERA and COLOR_BIN_LO_SIDE_IGNORE_VALUE_CAMERA are used in C++ code to exclude
        // areas of the image expected to be off target based on the camera settings.  Values are compared after remapping 
        // 0%-95% of the image to 0-180 hue, 95%-100% of the image to 180-255 hue.  Adjust the findHueAreas function in 
        // zprj\camera\src\cam_parms as needed if these are changed.
        public const int COLOR_BIN_HI_SIDE_IGNORE_VALUE = 50;   // remove hue bins that only have up to this hue value(s) out of 255 in the high hue bin
        /// <summary>
        /// Zero here, so the low-side exclusion removes nothing.
        /// </summary>
        public const int COLOR_BIN_LO_SIDE_IGNORE_VALUE = 0;    // remove hue bins that only have down to this hue value(s) out of 255 in the low hue bin
        #endregion
    }//class
}//namespace
