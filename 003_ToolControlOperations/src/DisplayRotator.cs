/*
 * Reads and changes the rotation of the current display through the Win32 DEVMODE calls.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolControlOperations
{
    public class DisplayRotator
    {
        /// <summary>
        /// Each member's number equals the DMDO value that TrySetMonitorOrientation writes for it,
        /// for example DEGREES_CW_90 = 3 = DMDO_270. This lets TryGetCurrentDisplayRotation cast
        /// the raw dmDisplayOrientation straight back to the same name.
        /// </summary>
        public enum Orientations
        {
            DEGREES_CW_0 = 0,
            DEGREES_CW_90 = 3,
            DEGREES_CW_180 = 2,
            DEGREES_CW_270 = 1
        }
        public static bool TryGetCurrentDisplayRotation(out Orientations currentOrientation)
        {
            var device = default(DEVMODE);
            device.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // dmSize must be filled in before the call. A null device name means the current
            // display, and a return of 0 means failure, which reports DEGREES_CW_0 and false.
            if (NativeMethods.EnumDisplaySettings(null, NativeMethods.ENUM_CURRENT_SETTINGS, ref device) == 0)
            {
                currentOrientation = Orientations.DEGREES_CW_0;
                return false;
            }
            currentOrientation = (Orientations) device.dmDisplayOrientation;
            return true;
        }
        public static bool TrySetMonitorOrientation(Orientations newRotation)
        {
            bool DisplayIsHorizontal(Orientations displayOrientation)
            {
                return (displayOrientation == Orientations.DEGREES_CW_0 || displayOrientation == Orientations.DEGREES_CW_180);
            }
            var device = default(DEVMODE);
            device.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            if (NativeMethods.EnumDisplaySettings(null, NativeMethods.ENUM_CURRENT_SETTINGS, ref device) != 0)
            {
                var oldRotation = (Orientations)device.dmDisplayOrientation;
                // An unchanged rotation succeeds at once without calling ChangeDisplaySettings.
                if (oldRotation == newRotation)
                    return true;
                switch (newRotation)
                {
                    case Orientations.DEGREES_CW_90:
                        device.dmDisplayOrientation = NativeMethods.DMDO_270;
                        break;
                    case Orientations.DEGREES_CW_180:
                        device.dmDisplayOrientation = NativeMethods.DMDO_180;
                        break;
                    case Orientations.DEGREES_CW_270:
                        device.dmDisplayOrientation = NativeMethods.DMDO_90;
                        break;
                    case Orientations.DEGREES_CW_0:
                        device.dmDisplayOrientation = NativeMethods.DMDO_DEFAULT;
                        break;
                    default:
                        throw new NotSupportedException(string.Format("Unexpected new displayorientation: {0}", newRotation));
                }
                // Moving between landscape and portrait swaps width and height. Example: 1920x1080
                // at DEGREES_CW_0 set to DEGREES_CW_90 becomes width 1080, height 1920. A move
                // from 0 to 180 keeps 1920x1080.
                if (DisplayIsHorizontal(oldRotation) != DisplayIsHorizontal(newRotation))
                {
                    // Swap the resolution.
                    var swap = device.dmPelsHeight;
                    device.dmPelsHeight = device.dmPelsWidth;
                    device.dmPelsWidth = swap;
                }
                
                
                // Flag 1 is CDS_UPDATEREGISTRY in Win32, so the change is also stored. A return of
                // 0 is DISP_CHANGE_SUCCESSFUL.
                var result = NativeMethods.ChangeDisplaySettings(ref device, 1);
                
                return result == 0;
            }
            return false;
        }
    }
}
