/*
 * Shows whether security cameras are enabled and lets the user toggle that device parameter. The
 * command opens a confirmation dialog. Continue flips the value in the database and then in
 * memory, logs the change, and refreshes the displayed texts. A second dialog then offers to
 * reinitialise the hardware. The callback fires when the overlay finishes.
 */
using System;
using System.Windows.Input;
using ToolControlGUI;
using Database;
using Database.Update;
using ToolControlSystem.EventLog.DbChange;
using static ToolControlSystem.Enums.HelpMenuKey;
using static ToolControlSystem.Enums.ParameterNamesDevice;
using static ToolControlSystem.LocalizedText.GUIStrings;
using static ToolControlSystem.Enums.ConditionLocations;
using static GuiShared.HandlerType;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    public class SecurityCameraEnableVM : AbstractStandardDeviceOverlayVM
    {
        private string mUpdateText;
        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<object> mCallback;

        public ICommand UpdateCameraSettingsCommand { get; }

        /// <summary>
        /// Holds the action label bound to the view. The setter raises the change notification so
        /// the label swaps between Enable and Disable after a toggle.
        /// </summary>
        public string UpdateText
        {
            get { return mUpdateText; }
            set
            {
                mUpdateText = value;
                OnPropertyChanged("UpdateText");
            }
        }

        /// <summary>
        /// GenerateUserInstructions is static so it can run inside the base constructor call,
        /// before any fields are assigned.
        /// </summary>
        public SecurityCameraEnableVM(IDeviceInfo deviceInfo, Action<object> callback)
            : base(GenerateUserInstructions(deviceInfo), deviceInfo)
        {
            mDeviceInfo = deviceInfo;
            mCallback = callback;
            UpdateText = GenerateUpdateText(deviceInfo);

            // CanExecute always returns true, so the command is never disabled.
            UpdateCameraSettingsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, SecurityCameraEnableVM_UpdateCameraSettingsCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => UpdateCameraSettingsCommandExecute()
            };
        }

        private void UpdateCameraSettingsCommandExecute()
        {
            // The prompt names the opposite state. For example, with cameras enabled it reads
            // "Update => Disable?".
            new DialogOverlayVM(
                Update + " => " + (mDeviceInfo.DeviceParameters.SecurityCamerasEnabled ? Disable : Enable) + "?",
                mDeviceInfo,
                res =>
                {
                    // Cancel leaves the parameter, the database and the texts unchanged.
                    if (res)
                    {
                        ChangeExternalCamerasEnabledValue();
                        // The restart dialog appears only after the new value is saved. Choosing
                        // Cancel keeps the saved value without reinitialising the hardware.
                        new DialogOverlayVM(HardwareRestartRequiredForChangesPrompt, mDeviceInfo,
                            restart =>
                            {
                                if (restart)
                                {
                                    mDeviceInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.DiagnosticsLogBuilder.HardwareReinitForced(mDeviceInfo.EventInfo));
                                    // If HardwareLayer is null, reinitialisation is skipped even
                                    // though the reinit event was already logged.
                                    mDeviceInfo.HardwareLayer?.Reinitialize();
                                }
                            }, Restart, Cancel).Launch();
                    }
                },
                Continue, Cancel).Launch();
        }

        private void ChangeExternalCamerasEnabledValue()
        {
            // The new value is the negation of the current in-memory flag.
            bool val = !mDeviceInfo.DeviceParameters.SecurityCamerasEnabled;
            using (var con = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                con.Open();
                // The database is written before the in-memory flag. If this throws, the flag, the
                // log and the texts stay as they were.
                new DeviceParametersDb(con).UpdateSingleParameter(SecurityCamerasEnabled, valueBoolean: val);
            }
            mDeviceInfo.DeviceParameters.SecurityCamerasEnabled = val;
            mDeviceInfo.SaveEventLogToDatabase(ParameterLogBuilder.CamerasEnabledChanged(mDeviceInfo.EventInfo, val));
            
            // Both texts are rebuilt from the updated flag so the overlay matches the new state.
            UserInstructions = GenerateUserInstructions(mDeviceInfo);
            UpdateText = GenerateUpdateText(mDeviceInfo);
        }

        /// <summary>
        /// For example, with cameras disabled this formats SecurityCamerasFeatureState with the
        /// Disabled text.
        /// </summary>
        private static string GenerateUserInstructions(IDeviceInfo deviceInfo) =>
            string.Format(SecurityCamerasFeatureState,
                deviceInfo.DeviceParameters.SecurityCamerasEnabled ? Enabled : Disabled);

        private static string GenerateUpdateText(IDeviceInfo deviceInfo) =>
            deviceInfo.DeviceParameters.SecurityCamerasEnabled
                ? Disable
                : Enable;

        /// <summary>
        /// The callback is invoked before base.OnFinished.
        /// </summary>
        protected override void OnFinished()
        {
            mCallback?.Invoke(null);
            base.OnFinished();
        }
    }
}
