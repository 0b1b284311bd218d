/*
 * Runs the database-backed login permission check, but the base class is given null for its second
 * constructor argument and the login broadcast is replaced by a callback supplied by the caller.
 */
using GuiShared.Device.Login;
using ToolControlSystem.Wcf;
using System;
using GuiShared;

namespace ToolControlDevice.Login
{
    public class LogInPermissionCheckerCustom : LogInPermissionCheckerDb
    {
        private readonly Action<WcfEmployee> mCustomLogInCallback;

        public LogInPermissionCheckerCustom(IDeviceInfoBase info, Action<WcfEmployee> customLogInCallback, bool blockAccessWhenLockedDown = false) : base(info, null, blockAccessWhenLockedDown)
        {
            mCustomLogInCallback = customLogInCallback;
        }

        /// <summary>
        /// The employee the base passes in goes only to the callback, and the scan request is
        /// ignored; when no callback was given, the result is dropped.
        /// </summary>
        protected override void BroadcastLogInEvent(UserScanData request, WcfEmployee employee)
        {
            mCustomLogInCallback?.Invoke(employee);
        }
    }
}
