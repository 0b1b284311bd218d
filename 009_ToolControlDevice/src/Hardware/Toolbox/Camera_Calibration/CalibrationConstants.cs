using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public static class CalibrationConstants
    {
        // this represents a strip that was captured using 4 cameras with 1 column per camera (which is mandatory since we use them to average the exposure time and light from all of the cameras)
        public class HorizontalStrip
        {
            public const int NumCameras = 4; // DO NOT CHANGE!

            // from what I could gather, all of our circuit boards have 2 chips with 3 rows and 2 columns
            // each chip can "see" 1920x1080 or in other words, 1/6 of the toolbox
            // starting in the top left corner and moving to the right (and starting with camera1 in our lingo), you would get: Camera1 => Chip1.Row1, Camera2 => Chip1.Row2, Camera3 => Chip1.Row3, Camera4 => Chip2.Row1 and so on
            // after skipping one pair (getting to Camera7), we got to Camera5 => Chip3.Row2, Camera6 => Chip3.Row3, and so on
            public int[] CameraIds;
        }

        // these could be determined automatically if we precisely know the platform travel distance (which would allow calculation of the spacing for each drawer position), but it wouldn't be as accurate as detecting them
        public class CalStrip : HorizontalStrip
        {
            /// <summary>
            /// Must match the length of Pattern, 85 entries.
            /// </summary>
            public const int NumColumns = 85;
            public const int NumRows = 5;
            public const int NumFidsPerColumnMin = 4;
            /// <summary>
            /// Five rows give 5-bit column values; 31 means all five set.
            /// </summary>
            public const int ColumnMaxValue = 31;
            public static readonly int[] Pattern =
                {
                    31,31,15,31,31,31,31,23,31,31,31,31,27,31,31,31,31,29,31,31,31,31,30,31,31,31,31,29,31,31,31,31,27,31,31,31,31,23,31,31,31,31,15,31,31,31,31,23,31,31,31,31,27,31,31,31,31,29,31,31,31,31,30,31,31,31,31,29,31,31,31,31,27,31,31,31,31,23,31,31,31,31,15,31,31
                };
        }

        public static class PositionStrip
        {
            public static readonly int[] POSITION_STRIP_PATTERN =
                {
                    3,3,3,3,1,3,1,3,3,3,2,3,2,3,3,1,1,3,3,1,2,3,3,2,1,3,3,2,2,3,1,3,2,3,1,1,1,1,3,1,1,2,3,1,2,1,2,1,3,1,2,2,3,2,1,1,3,2,1,2,3,2,2,1,3,2,2,2,1,1
                };
        }

        // have to split up the cameraids! if we don't mess with each camera individually, we will get faulty correction between boards for the left strip at least
        public static readonly HorizontalStrip WHITE_STRIP_LEFT = new HorizontalStrip { CameraIds = new[] { 1, 2, 3, 4 } };
        public static readonly HorizontalStrip WHITE_STRIP_RIGHT = new HorizontalStrip { CameraIds = new[] { 3, 4, 5, 6 } };
        public static readonly CalStrip CAL_STRIP_LEFT = new CalStrip { CameraIds = new[] { 1, 2, 3, 4 } };
        public static readonly CalStrip CAL_STRIP_RIGHT = new CalStrip { CameraIds = new[] { 3, 4, 5, 6 } };

        public static class CameraSystem
        {
            public const int ViewHeight = 288; // determined by original NGTC camera hardware
            public const int ViewWidth = 1280; // determined by original NGTC camera hardware
            public const int RoiHeight = 256; // chip size
            public const int RoiWidth = 1248; // chip size
        }

        public static class Mechanical
        {
            /// <summary>
            /// Distance to the top drawer position; each lower position adds DrawerPositionHeight.
            /// </summary>
            public const double TypicalDistanceFromCameraToTopFoam = 23.5; // in mm
            public const double DrawerPositionHeight = 2; // in mm
        }

        public static class Fid
        {
            public const double Width_mm = 6;
            public const double Spacing_mm = 9;
            public const double DiameterToSpacingRatio = (Width_mm / Spacing_mm);
            const double TypicalSpacingInPixelsTopDrawerPosition = 48;

            /// <summary>
            /// Spacing scales inversely with distance: position 0 gives 48 px, position 2 gives 48
            /// * 23.5 / 27.5, about 41 px.
            /// </summary>
            public static double GetApproximatePixelSpacing(int drawerPositionZeroIndexed)
            {
                double distanceBetweenCameraAndDrawerPosition = drawerPositionZeroIndexed * Mechanical.DrawerPositionHeight + Mechanical.TypicalDistanceFromCameraToTopFoam;
                return TypicalSpacingInPixelsTopDrawerPosition * Mechanical.TypicalDistanceFromCameraToTopFoam / distanceBetweenCameraAndDrawerPosition; // multiplying with zoom factor here is not necessary, as it is the same for all calibration strips and cancels out in later calculations
            }
        }
    }
}
