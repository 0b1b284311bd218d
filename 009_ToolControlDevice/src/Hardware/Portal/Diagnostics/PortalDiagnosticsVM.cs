/*
 * Runs the portal diagnostics overlay. Construction switches the device into Diagnostics operating
 * mode, logs the start, and builds RFID, web camera and CBI child view models from the portal's
 * hardware layer, picking the emulator RFID model when the hardware reports it is a simulator. A
 * periodic timer then keeps TestInfo current. OnFinished undoes this: it stops the timer, disposes
 * the children, logs the end, returns the device to Normal mode, and only then invokes the
 * caller's callback.
 */
using Common;
using Common.Timers;
using GuiShared;
using System;
using System.Windows;
using ToolControlDevice.Hardware.WebCam;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using static GuiShared.Events;
using static ToolControlSystem.LocalizedEnums.EnumStrings;
using static ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public class PortalDiagnosticsVM : AbstractStandardDeviceOverlayVM
    {
        private PeriodicTimer mStatusUpdateTimer;
        private readonly Action<object> mCallback;
        private readonly IDeviceInfo mDeviceInfo;

        public ImpinjRfidDiagnosticsVM RfidVM { get; }
        public DeviceWebCameraDiagnosticsVM CameraVM { get; }
        public PortalCbiDiagnosticsVM CbiVM { get; }
        public string TestInfo { get; private set; }

        /// <summary>
        /// Refreshes the ID-and-timestamp text and raises the change notification so bound views
        /// redraw. It runs once in the constructor and then on every timer tick.
        /// </summary>
        protected void UpdateTestInfo()
        {
            TestInfo = mDeviceInfo.IdAndTimeStamp();
            OnPropertyChanged("TestInfo");
        }

        public PortalDiagnosticsVM(IDeviceInfo info, PortalHardware portalHardware, Action<object> callback)
            : base(ToolControlSystem.LocalizedText.GUIStrings.Diagnostics + ": " + LocationTypes_Portal, info)
        {
            Log.Write("Launching portal diagnostics");
            mCallback = callback;
            mDeviceInfo = info;
            UpdateTestInfo();
            info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);
            info.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeStarted(info.EventInfo, "Portal Diagnostics"));

            // A null portalHardware fails this test, so it gets the Impinj model with null reader
            // and andon interfaces.
            if (portalHardware?.IsSimulator == true)
            {
                // The emulator model is stored in an ImpinjRfidDiagnosticsVM property, so it must
                // derive from that type.
                RfidVM = new EmulatorRfidDiagnosticsVM(info, portalHardware?.HardwareLayer?.TagReaderInterface, portalHardware?.HardwareLayer?.AndonInterface);
            }
            else
            {
                RfidVM = new ImpinjRfidDiagnosticsVM(info, portalHardware?.HardwareLayer?.TagReaderInterface, portalHardware?.HardwareLayer?.AndonInterface);
            }
            
            CameraVM = new DeviceWebCameraDiagnosticsVM(info, portalHardware?.HardwareLayer?.WebCameraInterface);
            CbiVM = new PortalCbiDiagnosticsVM(info, portalHardware);
            // The timer starts last, after every child model exists, with an interval of 60000.
            mStatusUpdateTimer = new PeriodicTimer(UpdateTestInfo, 60000);
            mStatusUpdateTimer.Start();
        }

        protected override void OnFinished()
        {
            // The timer is nulled after disposal, so a second call skips the timer teardown.
            if (mStatusUpdateTimer != null)
            {
                mStatusUpdateTimer.Stop();
                mStatusUpdateTimer.Dispose();
                mStatusUpdateTimer = null;
            }

            RfidVM.Dispose();
            CameraVM.Dispose();
            CbiVM.Dispose();
            // The end-of-diagnostics log and the return to Normal mode come after the children are
            // disposed, so hardware diagnostics are shut down before the mode changes.
            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeEnded(Info.EventInfo, "Portal Diagnostics"));
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            mCallback?.Invoke(null);
        }
    }
}
