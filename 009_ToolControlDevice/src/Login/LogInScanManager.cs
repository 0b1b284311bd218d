using GuiShared;
using GuiShared.BadgeScanners;
using GuiShared.Device;
using GuiShared.Device.Login;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using Common;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;

namespace ToolControlDevice.Login
{
    /// <summary>
    /// A class to wrap the listeners for a device that measures non-authenticated user scans.   This does NOT control logins, it just listens for scans.
    /// </summary>
    public class LogInScanManager : ILogInScanManager
    {
        /// <summary>
        /// Holds every listener that was created; all of them are disposed together and then the
        /// list is emptied.
        /// </summary>
        public List<IDisposable> ListenerList { get; }

        /// <summary>
        /// Create and activates the listeners
        /// </summary>
        public LogInScanManager(IDisplayManagerInfo info, WcfDeviceParameters deviceParameters, LogInScanRouteRequest initialBlockingRequest = null)
        {
            Log.Write("Creating LogInScanManager");
            ListenerList = new List<IDisposable>();
            // The RFID reader is added unless its SDK is disabled; with no
            // parameters at all it is still added.
            if (deviceParameters?.ServiceParameters?.CardScannerConfig != CardScannerConfig.SdkDisabled)
            {
                // If no secondary reader ID is given, -1 is passed instead.
                ListenerList.Add(new RFIDeasBadgeScanner(info, true, deviceParameters?.ServiceParameters?.BadgeScannerFormat, (deviceParameters?.SecondaryBadgeReaderDeviceID).GetValueOrDefault(-1)));
            }
            ListenerList.Add(new KeyboardListener(info.EventManager));
            try
            {
                // A handheld scanner failure is logged and skipped, so the badge and keyboard
                // listeners still work.
                ListenerList.Add(ScannerFactory.HandheldScanner(info.EventManager));
            }
            catch (Exception ex)
            {
                Log.Write("Zebra scanner failed: " + ex.Message);
            }
        }

        public void Dispose()
        {
            foreach (var d in ListenerList)
            {
                // Each listener is disposed on its own, so one that throws does not stop the rest.
                try
                {
                    d.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            ListenerList.Clear();
        }
    }
}
