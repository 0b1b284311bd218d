/*
 * Win32 user32 entry points and constants used to read and change display settings.
 */
using System;
using System.Runtime.InteropServices;

namespace ToolControlOperations
{
    class NativeMethods
    {
        /// <summary>
        /// dmDisplayOrientation values, written by DisplayRotator according to its own enum
        /// mapping.
        /// </summary>
        public const int DMDO_DEFAULT = 0; 
        public const int DMDO_90      = 1;
        public const int DMDO_180     = 2;
        public const int DMDO_270     = 3;
        /// <summary>
        /// Used by EnumDisplaySettings to get current settings.
        /// </summary>
        public const int ENUM_CURRENT_SETTINGS = -1;


        [DllImport("user32.dll")]
        internal static extern DISP_CHANGE ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, DisplaySettingsFlags dwflags, IntPtr lParam); 
        
        /// <summary>
        /// Returns a DISP_CHANGE code as a 32-bit integer, where 0 means success.
        /// </summary>
        [DllImport("User32.dll")]
        [return: MarshalAs(UnmanagedType.I4)]
        internal static extern Int32 ChangeDisplaySettings([In, Out] ref DEVMODE lpDevMode, [MarshalAs(UnmanagedType.U4)] UInt32 dwflags);

        [DllImport("user32.dll")]
        internal static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags); 
        
        /// <summary>
        /// CharSet.Ansi marshals the device name as ANSI. The result is 0 when the settings cannot
        /// be read.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern Int32 EnumDisplaySettings(string lpszDeviceName, Int32 iModeNum, ref DEVMODE lpDevMode);
    }
}
