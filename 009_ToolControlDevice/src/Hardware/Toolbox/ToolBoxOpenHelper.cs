/*
 * Changes the toolbox into the requested system mode through the base state changer, and collects
 * camera fast-boot wake failures reported while the change runs. Setup subscribes to every
 * camera's hardware error event, and ResultReceived unsubscribes again. If any camera ids were
 * collected, ResultReceived logs them, saves an event-log entry and shows a message overlay before
 * marking the change finished and passing the result on. Cancel reports CancelledWithError or
 * Aborted, depending on the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolBoxOpenHelper : AbstractToolBoxStateChanger
    {

        #region Public

        public ToolBoxOpenHelper(IDeviceInfo deviceInfo, SystemModes openMode,
            Action<ConditionCodes> callback, bool allowContinueWithError = false, ToolboxHardware toolboxHardware = null)
            : base(openMode, deviceInfo, false, allowContinueWithError, true,toolboxHardware)
        {
            mCallback = callback;
            mCamerasWithFastBootFailures = new List<int>();
        }
        #endregion

        #region Protected

        protected override bool InvokeCancelOnDiagnosticsLaunch => true;
        protected override ConditionLocations ErrorLocation => ConditionLocations.ToolboxOpenHelper;

        protected override void Setup()
        {
            foreach (IHardwareCommandExecutorWithErrorEvent hw in mHal.CameraSetInterface)
            {
                hw.HardwareErrorEvent += OnCameraHardwareErrorEvent;
            }
        }

        private void OnCameraHardwareErrorEvent(ConditionInfo error)
        {
            // Only FastBootLineInactive errors whose Details parse as an integer camera id are
            // collected. Others are ignored here.
            if (error.Condition == ConditionCodes.FastBootLineInactive
                && int.TryParse(error.Details, out int id))
            {
                // Ids are not deduplicated, so a camera that reports twice appears twice in the
                // list.
                mCamerasWithFastBootFailures.Add(id);
            }
        }

        /// <summary>
        /// No precondition is checked, so opening always proceeds.
        /// </summary>
        protected override bool CheckPrecondition()
        {
            return true;
        }

        protected override void ResultReceived(ConditionCodes result)
        {
            // Handlers are removed before reporting, so errors raised after the result has arrived
            // are not collected.
            foreach (IHardwareCommandExecutorWithErrorEvent hw in mHal.CameraSetInterface)
            {
                hw.HardwareErrorEvent -= OnCameraHardwareErrorEvent;
            }

            if (mCamerasWithFastBootFailures.Count > 0)
            {
                // Ids are sorted ascending; reports from cameras 5, 2 and 5 become "2,5,5" in the
                // log and in the message.
                var formattedIds = mCamerasWithFastBootFailures.OrderBy(c => c).ToList();
                Log.Write($"Fast boot inactive failures reported: {string.Join(",", formattedIds)}");

                // This condition is built only to format the DevInfo text shown in the overlay.
                var c = new ConditionInfo(ConditionCodes.FastBootLineInactive, ConditionLocations.CameraBringup, GUIStrings.Camera +": "+string.Join(",", formattedIds));
                mDeviceInfoBase.SaveEventLogToDatabase(
                    PowerLogBuilder.FastBootWakeFromSleepError(mDeviceInfoBase.EventInfo, formattedIds));
                new MessageOverlayVM(GUIStrings.CameraWakeFromSleepErrorDisplay +"\n" + $"({c.DevInfo()})", mDeviceInfoBase).Launch();
            }

            // mFinished is set before the callback runs.
            mFinished = true;
            mCallback?.Invoke(result);
        }

        protected override void CancelInternal(bool continueWithError)
        {
            // With continueWithError the callback gets CancelledWithError; otherwise it gets
            // Aborted.
            if (continueWithError)
            {
                mCallback?.Invoke(ConditionCodes.CancelledWithError);
                return;
            }
            mCallback?.Invoke(ConditionCodes.Aborted);
        }

        #endregion

        #region Members

        /// <summary>
        /// Receives either the mode-change result or a cancel code.
        /// </summary>
        private readonly Action<ConditionCodes> mCallback;

        // Camera has to be woken up after fast boot, and it is possible the wake-up fails.
        // Therefore, no error handling inside fast boot, we need to retrieve the error if
        // it fails to wake up after fast boot completes.
        private readonly List<int> mCamerasWithFastBootFailures;

        #endregion
    }
}
