/*
 * Wires the join-service overlay to this framework's device code. The overlay view model opens
 * network setup from the settings menu and gathers join details through the Windows entry process.
 * It runs time-sync tests through TimeSyncer and asks JoinServiceBGWFactory for its background
 * worker. The factory picks a worker by the device location's type, and the worker classes defined
 * here all derive from AbstractJoinServiceBgwKitHandler, so they share its connector, kit handler
 * and time syncer. TimeSyncerFramework adapts the static TimeSyncer to the syncer interface.
 */
using System;
using System.ComponentModel;
using GuiShared.ViewModels;
using GuiShared.ServiceInterface;
using GuiShared.Diagnostics;
using GuiShared;
 
using System.Windows;
using System.Windows.Controls;
using ToolControlDevice.ITNetworking;
using ToolControlGUI;

namespace ToolControlDevice.ServiceInterface
{
    public class JoinServiceOverlayFrameworkVM : AbstractJoinServiceOverlayVM
    {
        /// <summary>
        /// The same device info the base receives, kept as IDeviceInfo for the network menu and the
        /// worker factory.
        /// </summary>
        readonly IDeviceInfo mDeviceInfoFramework;

        public JoinServiceOverlayFrameworkVM(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, System.Action<object> callback, bool launchedAtStartup)
            : base(info, deviceSerialNumber, joinInfo, callback, launchedAtStartup)
        {
            mDeviceInfoFramework = info;
        }

        protected override void SettingsMenuExecute()
        {
            // Passes on whether the overlay was opened at startup.
            new NetworkSetupMenuVM(mDeviceInfoFramework, mLaunchedAtStartup).Launch();
        }

        protected override void GetJoinInfoProcess(System.Action<JoinServiceInfo, ToolControlSystem.ConditionInfo> callback)
        {
            // Join details come back through the callback together with a condition.
            new DeviceJoinServiceInfoEntryProcessWindows(JoinInfo, Info)
                .Start(callback);
        }

        protected override bool SupportsTimeSync()
        {
            return true;
        }

        protected override bool ExecuteTimeSyncTest(DiagnosticTestMonitor testMonitor)
        {
            // Tests against the service computer named in the current join info, reporting through
            // the given monitor.
            return TimeSyncer.UpdateTimeSyncStatus(JoinInfo.ServiceConnectionParams.ComputerName, testMonitor);
        }

        protected override BackgroundWorker GetJoinProcessBackgroundWorker()
        {
            // The restart flag is the inverse of launch-at-startup: an overlay launched at startup
            // gets restartRequired false, and any other gets true.
            return JoinServiceBGWFactory.Get(mDeviceInfoFramework, mDeviceSerialNumber, JoinInfo, !mLaunchedAtStartup);
        }
    }

    /// <summary>
    /// Internal, unlike the other worker classes here, but still returned by the factory for rotary
    /// tambour locations.
    /// </summary>
    class RotaryTambourJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        public RotaryTambourJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
    }
	
	public static class JoinServiceBGWFactory
    {
		/// <summary>
		/// Returns a new worker on each call. Listed location types with no join worker throw
		/// NotSupportedException, and any unlisted type throws NotImplementedException, so callers
		/// never get null.
		/// </summary>
		public static AbstractJoinServiceBGW Get(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
        {
            switch (info.DeviceLocation.LocationType)
            {
                case ToolControlSystem.Enums.LocationTypes.OpticalToolBox: return new OpticalToolboxJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case ToolControlSystem.Enums.LocationTypes.RfidCabinet: return new RfidCabinetJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case ToolControlSystem.Enums.LocationTypes.ToolCrib: return new ToolCribJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case ToolControlSystem.Enums.LocationTypes.LockerHub: return new LockerHubJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case ToolControlSystem.Enums.LocationTypes.Portal: return new PortalJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case ToolControlSystem.Enums.LocationTypes.RotaryTambour: return new RotaryTambourJoinServiceBGW(info, deviceSerialNumber, joinInfo, restartRequired);
                case ToolControlSystem.Enums.LocationTypes.OrgLocation:
                case ToolControlSystem.Enums.LocationTypes.WorkLocation:
                case ToolControlSystem.Enums.LocationTypes.ToolCribSub:
                case ToolControlSystem.Enums.LocationTypes.KeylessEntry:
                    throw new NotSupportedException(info.DeviceLocation.LocationType.ToString());
                default: throw new NotImplementedException(info.DeviceLocation.LocationType.ToString());
            }
        }
    }

    public class OpticalToolboxJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        public OpticalToolboxJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
    }

    public class PortalJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        public PortalJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
    }

    public class RfidCabinetJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        public RfidCabinetJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
            : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
    }

    public class TimeSyncerFramework : IServiceTimeSyncer
    {
        /// <summary>
        /// The name is passed on unchanged; the overlay passes the service computer name from the
        /// join info.
        /// </summary>
        public bool UpdateTimeSyncStatus(string serviceName, DiagnosticTestMonitor baseMonitor)
        {
            return TimeSyncer.UpdateTimeSyncStatus(serviceName, baseMonitor);
        }
    }
}
