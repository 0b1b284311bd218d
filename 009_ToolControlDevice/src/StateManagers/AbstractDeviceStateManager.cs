using System;
using System.Reflection;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.ITNetworking;
using ToolControlDevice.Login;
using ToolControlDevice.OverlayControls.Menu;
using ToolControlDevice.Tools;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    /// <summary>
    /// Represents the full state of either tool box or tool crib hardware.
    /// 
    /// Maintaining this as a class allows access to unified data, such as a switch in the form of
    /// null-against-IHardwareInterfaceAccessor among a list of accessors, rather than multiple inheritance.
    /// </summary>
    public abstract class AbstractDeviceStateManager : AbstractDeviceStateManagerBase, IStateManager
    {
        #region fields

        protected IDeviceInfo mDeviceInfo;

        #endregion

        #region constructor

        /// <summary>
        /// Device Inherits its admin / maintenance capability from our DB / Wcf client connection.
        /// </summary>
        protected AbstractDeviceStateManager(IDeviceInfo deviceInfo, bool testMode = false) : base(deviceInfo, testMode)
        {
            // The field is assigned before Setup because Setup is virtual and overrides read
            // mDeviceInfo.
            mDeviceInfo = deviceInfo;
            Setup();
        }

        /// <summary>
        /// Without an impact on the Admin Client code invokes needed setup functions
        /// that allow Admin mode to bypass. Admin client will call bare constructor 
        /// only.
        /// </summary>
        protected virtual void Setup()
        {
            // Without a database no tool list is created, and SupportsInventory then reports
            // false.
            if (mDbAvailable)
            {
                ToolListManager = new ToolListDeviceVM(mDeviceInfo);
            }
        }

        #endregion

        #region property extensions

        /// <summary>
        /// Each disposal is guarded by a null check, because the tool list and both monitors may
        /// never have been created.
        /// </summary>
        public override void Dispose()
        {
            ((IDisposable)ToolListManager)?.Dispose();
            HardwareMonitor?.Dispose();
            HardwareMonitorSmall?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Communicates presting or closing of hardware level door overlay
        /// </summary>
        public IDisposable HardwareMonitor { get; protected set; }

        /// <summary>
        /// Communicates presting or closing of hardware level door overlay
        /// </summary>
        public IDisposable HardwareMonitorSmall { get; protected set; }

        #endregion

        #region overrides

        /// <summary>
        /// Handle action from Main Lockerizer screen
        /// </summary>
        /// <param name="callback"></param>
        protected override void MenuCommandExecute(object callback)
        {
            // If the callback is not an Action, cast is null and the menu is launched without a
            // completion callback.
            var cast = callback as Action;

            new MainMenuVM(mDeviceInfo, HardwareInterface.SystemChangesMenuProvider, HardwareInterface.TroubleshootingMenuProvider, cast).Launch();
        }

        public IAbstractToolInventoryListVM ToolListManager { get; protected set; }

        public override bool SupportsInventory => ToolListManager != null;

        #endregion

        #region middle layer

        protected override IMainHwInterface CreateHwInterface(IDeviceInfoBase deviceInfo, bool isTestMode)
        {
            // The cast assumes that this manager is only ever built with an IDeviceInfo; any other
            // IDeviceInfoBase throws InvalidCastException.
            return Hardware.DeviceHardwareFactory.GetMainHwInterface((IDeviceInfo)deviceInfo, deviceInfo.DeviceParameters, isTestMode);
        }

        protected override void PlatformSpecificInitChecks()
        {
            // Installation Verification
            try
            {
                // Folder containing assembly always should match user data directory entail matching
                // user account (unless undefined separate operator account chose/configured)
                var localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The check is a plain string prefix test, so it is case-sensitive and a sibling
                // folder that shares the prefix would also pass.
                var startFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (startFolder.StartsWith(localFolder))
                {
                    Log.Write($"Confirmed application data path contained in executing path {startFolder}");
                }
                else if ((mDeviceInfo.HardwareLayer?.IsSimulatedHardware ?? false) || System.Diagnostics.Debugger.IsAttached)
                {
                    // Emulator installs in woods.  Very irritating popup.
                    Log.Write(Log.Type.Information, $"Application data path {localFolder} " +
                        $"NOT contained in executing path {startFolder}\nSuppressing notification due to emulator or debugger");
                }
                else
                {
                    // This has been a long standing case that should be eliminated as a possiblity
                    Log.Write(Log.Type.Information, $"Application data path {localFolder} NOT contained in executing path {startFolder}");
                    // The mismatch popup appears only on real hardware with no debugger attached;
                    // the other branches just log it.
                    new MessageOverlayVM(GUIStrings.ApplicationStartUserPathMismatchError, mDeviceInfo).Launch();
                }
            }
            catch (Exception ex)
            {
                // These can be imcompatibilities with frequent updates tolerated.
                Log.Write(Log.Type.Information, $"Failed to confirm application data path matches start path: {ex}");
            }
            // End Installation Verification

            try
            {
                // Only should do the cache cleanup check on computers where we control the OS.
                if (mDeviceInfo.GuiType.DoesGuiTypeSoftwareControlOS())
                {
                    // The config override takes precedence over the OS-control check, and it only
                    // applies to GUI types that control their OS.
                    if (mDeviceInfo.ConfigOverrides.SkipDeviceHardDriveCacheSettingsCheck)
                    {
                        Log.Write(Log.Type.Information, "Bypassing hard disk write cache check due to config override settings");
                    }
                    else
                    {
                        // Failures here are caught and logged below, so a cache repair problem
                        // never stops startup.
                        ITNetworking.HardDriveCacheDiagnostics.CheckAndRepairCache(mDeviceInfo, false, true);
                    }
                }
                else
                {
                    Log.Write($"Bypassing hard disk write cache check since GuiType does not control its own OS");
                }
            }
            catch (Exception ex)
            {
                // Can always fail on admin client because user doesn't have admin permissions
                Log.Write(ex);
            }

        }

        /// <summary>
        /// Begin processing the log in in the targeted platform
        /// </summary>
        /// <param name="logInEmployee">Log in id already processed against user login preferences</param>
        /// <param name="callback">To inform device launching progress bar of LogIn outcome</param>
        protected override void StartLogInProcess(
            WcfEmployee logInEmployee,
            Action<LogInCompleteData> callback)
        {
            // A new login state manager is built for each login, so no login state is carried over
            // between attempts.
            new LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(logInEmployee, callback);
        }

        /// <summary>
        /// The base implementation always returns ACCEPTED_ERROR, and device types that support
        /// audits must override it.
        /// </summary>
        public virtual ConditionCodes StartAudit()
        {
            return ConditionCodes.ACCEPTED_ERROR;
        }


        #endregion


    }
}
