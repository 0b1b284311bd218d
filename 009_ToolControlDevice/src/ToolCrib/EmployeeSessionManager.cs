/*
 * Runs an employee's tool-crib session on top of BaseEmployeeSessionManager and adds two ways to
 * end it: an inactivity timeout and a badge scan by another employee. A timeout plays a buzzer and
 * forces a logout. A scan by another employee who holds SignOutAnotherUsersSession stores that
 * scan and forces a logout on a background task. A forced logout closes overlays and commits the
 * session. When the base class calls ExitCallbackInvoke, any signature is queued as a
 * file-transfer request, and the exit callback then receives the stored scan.
 */
using System;
using System.Data.Common;
using System.Windows.Controls;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.ToolCrib;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ToolCrib
{
    public class EmployeeSessionManager : BaseEmployeeSessionManager, IToolCribScreenManager
    {
        private readonly Action<UserScanData> mExitCallback;
        /// <summary>
        /// The scan that triggered a takeover, handed to the exit callback; it stays null unless a
        /// permitted scan by another employee set it.
        /// </summary>
        private UserScanData mPendingUserScanData;
        private ToolCribLogoutMonitor mAutoLogoutMonitor;

        public bool IsSelected { get; set; }
        public string Instructions => string.Empty;

        public EmployeeSessionManager(IDeviceInfo info, Action<UserScanData> exitCallback) : base(info, null, info.SessionEmployee, info.DeviceLocation.Id, info.DeviceConfig)
        {
            mExitCallback = exitCallback;
            mAutoLogoutMonitor = new ToolCribLogoutMonitor(info);
            mAutoLogoutMonitor.InactivityTimeoutEvent += OnInactivityTimeout;
        }

        /// <summary>
        /// The handler is detached before the monitor is disposed so no timeout reaches this
        /// session afterwards. Nulling the field makes a repeated Dispose skip this block.
        /// </summary>
        public override void Dispose()
        {
            if (mAutoLogoutMonitor != null)
            {
                mAutoLogoutMonitor.InactivityTimeoutEvent -= OnInactivityTimeout;
                mAutoLogoutMonitor.Dispose();
                mAutoLogoutMonitor = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// The checks run in order: mInfo must be an IDeviceInfo, CompleteCribSessionOnBadgeScan
        /// must be on, and the scanner must not be the current attendant. After that, the combined
        /// permissions for the device location decide. Each earlier rejection only logs; the
        /// permission rejection alone also plays AccessDenied.
        /// </summary>
        protected override void NonSessionEmployeeScanHandler(DbConnection dbConnection, UserScanData scanData, WcfEmployee employee)
        {
            var info = mInfo as IDeviceInfo;
            if (info == null)
            {
                Log.Write(Log.Type.Error, "Unexpected mInfo type ... ignoring scan");
                return;
            }

            if (!info.DeviceConfig.CompleteCribSessionOnBadgeScan)
            {
                Log.Write( "CompleteCribSessionOnBadgeScan option disabled ... ignoring scan");
                return;
            }

            if (employee.Id == mInfo.CurrentEmployee.Id)
            {
                Log.Write( "Ignore attendant badge scan");
                return;
            }

            // The returned set is indexed by the Permissions value cast to int.
            var permissionSet = new ProfileDb(dbConnection, false).GetEmployeeCombinedPermissions(employee.Id, info.DeviceLocation.Id);

            if (permissionSet[(int)Permissions.SignOutAnotherUsersSession])
            {
                Log.Write( "Valid user badge scan ... logout current user and login the new user");
                // The scan is stored before the logout starts, so it is already in place when
                // ExitCallbackInvoke passes it on.
                mPendingUserScanData = scanData;
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeSessionManager_NonSessionEmployeeScanHandler, mInfo, ForceLogout);
                return;
            }

            Log.Write( "Ignoring scan of user without proper permission");

            mInfo.EventManager.GetEvent<SoundRequestEvent>()
                .Publish(new SoundInfo(SoundFiles.AccessDenied, null));
        }

        private void OnInactivityTimeout()
        {
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.TimeoutBuzzer, null));
            ForceLogout();
        }

        /// <summary>
        /// Overlays are hard-cancelled before the commit, so none stay open over the session being
        /// ended.
        /// </summary>
        private void ForceLogout()
        {
            var info = mInfo as IDeviceInfo;
            info?.CloseAllOverlays(OverlayFinishTypes.HardCancel);

            ExecuteCommit(true);
        }

        /// <summary>
        /// An employee session always reports unsaved changes.
        /// </summary>
        public bool AreThereUnsavedChanges()
        {
            return true;
        }

        /// <summary>
        /// The signature is saved only when sigString is non-null, a session id exists and mInfo is
        /// an IDeviceInfo. The document is keyed by the device serial number and the session id.
        /// The callback argument is not used, and the stored exit callback runs in every case.
        /// </summary>
        protected override void ExitCallbackInvoke(Action<string> callback, string sigString)
        {
            if (sigString != null)
            {
                // if there is an open session this will not be null
                if (mInfo.EventInfo.SessionID != null)
                {
                    var info = mInfo as IDeviceInfo;
                    if (info != null)
                    {
                        var doc = EmployeeSignatureMaker.Save(sigString, info.Device.SerialNumber, mInfo.EventInfo.SessionID.Value);

                        using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            conn.Open();
                            new FileTransferRequestDb(conn).Add(doc);
                        }
                    }
                }
            }

            mExitCallback?.Invoke(mPendingUserScanData);
        }
    }
}
