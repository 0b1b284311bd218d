/*
 * A badge-scan prompt that, once activated, sends scans through a custom permission checker. It
 * hands the first non-null employee to the caller's callback and then finishes the prompt. The
 * base prompt is given null for its second constructor argument.
 */
using GuiShared.Device.Employees;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System;
using Common;
using Database;
using GuiShared;

namespace ToolControlDevice.Login
{
    public class UserNonStandardLogInRequestVM : DeviceBadgeScanRequestVM
    {
        private readonly Action<WcfEmployee> mLoginCallback;
        private LogInPermissionCheckerCustom mCustomLogInChecker;
        private readonly GuiShared.IDeviceInfoBase mDeviceInfo;

        public UserNonStandardLogInRequestVM(string userPrompt, Action<WcfEmployee> callback, GuiShared.IDeviceInfoBase deviceInfo, int milliSecToShow = 10000, bool speakUserPrompt = false) :
            base(userPrompt, null, deviceInfo, milliSecToShow, speakUserPrompt)
        {
            mDeviceInfo = deviceInfo;
            mLoginCallback = callback;
        }

        public override void Activate()
        {
            base.Activate();
            // The checker is created only on activation, after the prompt asked the normal scan
            // handling to ignore scans, so tear-down assumes activation has already run.
            mCustomLogInChecker = new LogInPermissionCheckerCustom(mDeviceInfo, OnLogInResult);
        }

        /// <summary>
        /// Null results are ignored and the prompt stays open. For a non-null employee, the
        /// caller's callback runs before the prompt finishes.
        /// </summary>
        private void OnLogInResult(WcfEmployee result)
        {
            if (result != null)
            {
                mLoginCallback?.Invoke(result);
                OnFinished();
            }
        }

        /// <summary>
        /// Disposes the checker created in Activate before the base finish runs, so the checker is
        /// released first.
        /// </summary>
        protected override void OnFinished()
        {
            mCustomLogInChecker.Dispose();
            base.OnFinished();
        }
    }
}
