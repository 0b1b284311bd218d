/*
 * Drives the first-run setup of a device as a chain of dialog callbacks. RequiresSetup and
 * StartSetupProcess test the same three device parameters in the same order: a missing serial
 * number, a pending resume-join token, and a missing service computer name. The serial path
 * validates and stores an entered number, then publishes a window reinitialize request. The join
 * path runs the subclass's service join and routes its ConditionInfo result to success, restart or
 * failure handling. Subclasses supply storage, network setup and the join process through the
 * abstract members, and the shared mInfo holds the parameters every step reads and writes.
 */
using System;
using System.Collections.Generic;
using Common;
using static GuiShared.Events;
using GuiShared.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared
{
    /// <summary>
    /// Performs initial setup of new device:
    /// - serial number (i.e. device "personality")
    /// - network configuration/testing
    /// - service join
    /// </summary>
    public abstract class AbstractNewDeviceSetup
    {
        /// <summary>
        /// Mediator shared by every step; its DeviceParameters are read to choose the setup path
        /// and written when a serial number is stored or cleared.
        /// </summary>
        protected readonly IDeviceInfoBase mInfo;

        protected abstract void PromptUserToStartNewDeviceProcess();
        protected abstract void WriteNewSerialNumber(string newSerialNumber);
        protected abstract void ClearRejoinServiceCredentials();
        protected abstract void NetworkSetupMenu(string title, Action finishedCallback);
        protected abstract void JoinServiceProcess(JoinServiceInfo joinInfo, Action<object> callback);

        protected AbstractNewDeviceSetup(IDeviceInfoBase mediator)
        {
            mInfo = mediator;
        }

        /// <summary>
        /// True when any of the three conditions StartSetupProcess branches on holds; if this
        /// returns false and StartSetupProcess is still called, it falls through to
        /// ShowUnhandledCaseError.
        /// </summary>
        public bool RequiresSetup()
        {
            return ((mInfo.DeviceParameters.SerialNumber == null)
                || (mInfo.DeviceParameters.ResumeJoinServiceToken != null)
                || (mInfo.DeviceParameters.ServiceConnectionParams.ComputerName == null));
        }

        public virtual void StartSetupProcess()
        {
            // A missing serial number wins over every other condition, so a device with no serial
            // and a resume token goes to the serial prompt first; the other checks only run after
            // PostSerialNumberValidateInitLoad.
            if (mInfo.DeviceParameters.SerialNumber == null)
            {
                Log.Write("No device serial number found.  Prompting user to select setup procedure.");
                PromptUserToStartNewDeviceProcess();
            }
            else
            {
                mInfo.PostSerialNumberValidateInitLoad();
                if (mInfo.DeviceParameters.ResumeJoinServiceToken != null)
                {
                    Log.Write("Resume service join token found.  Prompting user to select action");
                    new ViewModels.DialogOverlayVM(GUIStrings.ServiceJoinResumeAfterRestartPrompt, mInfo, OnRejoinServiceResponse).Launch();
                }
                else if (mInfo.DeviceParameters.ServiceConnectionParams.ComputerName == null)
                {
                    // Only GUI types that control the OS get the network setup menu before
                    // joining; the join then starts from that menu's finished callback rather than
                    // immediately.
                    if (mInfo.GuiType.DoesGuiTypeSoftwareControlOS())
                    {
                        Log.Write("No service url found.  Launching network setup menu prior to join service process");
                        LaunchNetworkSetupMenu(() => LaunchJoinService(null));
                    }
                    else
                    {
                        Log.Write("No service url found.  Launching join service process");
                        LaunchJoinService(null);
                    }
                }
                else
                {
                    // Reached only when the serial number, resume token and computer name are all
                    // set, which RequiresSetup reports as needing no setup.
                    ShowUnhandledCaseError();
                }
            }
        }

        protected void ShowUnhandledCaseError()
        {
            Log.Write(Log.Type.Warning, "Device setup was called with no tasks.  Will post message and shutdown");  // Shouldn't happen
            // The shutdown request is issued only when the error overlay's callback runs.
            new ViewModels.ErrorMessageOverlayVM(new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedCondition, ConditionLocations.AppTypeNewDeviceSetup), null), mInfo, () => Shutdown("Unhandled device setup condition")).Launch();
        }

        protected void PromptUserToEnterNewSerialNumber()
        {
            // Typed text is checked with the same IsValidSerialNumber rule that
            // ValidateSerialNumber applies afterwards, plus a fragment check for partial input.
            new ViewModels.TouchScreenKeyboardOverlayVM(mInfo, ViewModels.TouchScreenKeyboardKeySets.SerialNumberEntry, GUIStrings.SerialNumberEnter, string.Empty, OnSerialNumberEntered, 8, SerialNumberValidator.IsValidSerialNumber, SerialNumberValidator.IsValidSerialNumberFragment).Launch();
        }

        /// <summary>
        /// Reports problems by throwing rather than returning: a null or empty value raises a
        /// ToolControlException, a badly formatted one a validation exception, and a well formed
        /// one whose decoded GUI type does not fit the running program a validation exception
        /// carrying the mismatch message.
        /// </summary>
        protected void ValidateSerialNumber(string newSerialNumber, ConditionLocations location)
        {
            if (string.IsNullOrEmpty(newSerialNumber))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ParameterOutOfBound, ConditionLocations.DatabaseInit), null);
            }

            if (!SerialNumberValidator.IsValidSerialNumber(newSerialNumber))
            {
                throw new ToolControlValidationException(location, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.InvalidFormat, FieldTypes.SerialNumber, newSerialNumber, null) });
            }

            GuiTypes newGuiType = SerialNumberValidator.GetDeviceInfoFromSerialNumber(newSerialNumber).Type.GetGuiTypeFromLocationType();
            // A decoded type passes if it equals the running GUI type, is RotaryTambour or Portal,
            // or if the program runs as LockerHub; for example a LockerHub program accepts any
            // valid serial, while another program rejects a serial decoding to a third type that
            // is neither RotaryTambour nor Portal.
            if (newGuiType != mInfo.GuiType
                && newGuiType != GuiTypes.RotaryTambour
                && newGuiType != GuiTypes.Portal
                && mInfo.GuiType != GuiTypes.LockerHub)
            {
                Log.Write(Log.Type.Warning, $"User entered {newGuiType} serial number for program running {mInfo.GuiType} gui type");
                throw new ToolControlValidationException(location, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.InvalidFormat, FieldTypes.SerialNumber, newSerialNumber, GUIStrings.SerialNumberDeviceTypeMismatch) });
            }
        }

        protected void StoreNewSerialNumber(string newSerialNumber)
        {
            // Persisted before the in-memory value is set, so if the write throws,
            // DeviceParameters keeps its old serial number.
            WriteNewSerialNumber(newSerialNumber);
            mInfo.DeviceParameters.SerialNumber = newSerialNumber;
        }

        protected void OnSerialNumberEntered(string newSerialNumber)
        {
            Log.Write($"User entered serial number {newSerialNumber}");
            // Validation, storage and the reinitialize request run in this order inside the wait
            // overlay's action, so a rejected number is never written; only
            // ToolControlValidationException is caught here and shown as an error overlay.
            new ViewModels.PleaseWaitVM(() =>
            {
                try
                {
                    ValidateSerialNumber(newSerialNumber, ConditionLocations.DatabaseInit);
                    StoreNewSerialNumber(newSerialNumber);
                    mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo());
                }
                catch (ToolControlValidationException tcvExc)
                {
                    OnInvalidSerialNumberProvided(tcvExc);
                }

            }, $"{GUIStrings.Initializing}: {GUIStrings.Database}", mInfo, ConditionLocations.DatabaseInit, null, true, OnNoSerialNumberProvided).Launch();
        }

        protected virtual void OnInvalidSerialNumberProvided(ToolControlValidationException e)
        {
            // Dismissing the error reopens the keyboard, so entry repeats until a number passes
            // validation.
            new ViewModels.ErrorMessageOverlayVM(e, mInfo, PromptUserToEnterNewSerialNumber).Launch();
        }

        protected virtual void OnNoSerialNumberProvided()
        {
            // Passed to PleaseWaitVM as its final callback in OnSerialNumberEntered; it exits
            // through the same shutdown warning overlay as the other failure paths.
            Shutdown("Serial number entry cancelled");
        }

        private void OnRejoinServiceResponse(bool response)
        {
            Log.Write($"User response {response}");
            // The join info is built from the current parameters before the restart credentials
            // are cleared; a negative answer passes null, the same argument the other
            // StartSetupProcess paths use, and credentials are cleared on either answer.
            var joinInfo = (response ? new JoinServiceInfo(mInfo.DeviceParameters) : null);
            ClearRejoinServiceCredentials();
            LaunchJoinService(joinInfo);
        }

        private void LaunchNetworkSetupMenu(Action finishedCallback)
        {
            NetworkSetupMenu($"{GUIStrings.NetworkSetup}: {GUIStrings.ServiceConnection}", finishedCallback);
        }

        protected void LaunchJoinService(JoinServiceInfo joinInfo)
        {
            JoinServiceProcess(joinInfo, OnInitJoinServiceCompleted);
        }

        private void OnInitJoinServiceCompleted(object result)
        {
            // A null result leaves errInfo null, so neither condition matches and it is handled as
            // a failure; a non-null result of another type throws InvalidCastException here.
            var errInfo = (ConditionInfo)result;
            Log.Write("Result = " + errInfo?.DevInfo());
            if (errInfo?.Condition == ConditionCodes.Success)
            {
                OnServiceJoinSuccess();
            }
            else if (errInfo?.Condition == ConditionCodes.RestartRequired)
            {
                // Nothing further is started on this path; the setup chain ends here.
                Log.Write("Service join requested restart, assuming it has things handled");
            }
            else
            {
                OnServiceJoinFailure();
            }
        }

        protected virtual void OnServiceJoinSuccess()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo());
        }

        protected virtual void OnServiceJoinFailure()
        {
            // Before the first service connection has ever completed, the user may clear the
            // serial number and restart setup, which sends StartSetupProcess back to
            // PromptUserToStartNewDeviceProcess; afterwards the only way out is shutdown.
            if (!mInfo.DeviceParameters.InitialServiceConnectionCompleted)
            {
                new ViewModels.DialogOverlayVM($"{GUIStrings.ServiceConnectionRequired}\n{GUIStrings.SelectOptionPrompt}", mInfo, (response) =>
                {
                    if (response)
                    {
                        Log.Write("User selected to re-enter serial number");
                        mInfo.DeviceParameters.SerialNumber = null;
                        StartSetupProcess();
                    }
                    else
                    {
                        Log.Write("User selected to shutdown");
                        Shutdown("Initialize join service failed");
                    }
                }, GUIStrings.ChangeSerialNumber, GUIStrings.Shutdown).Launch();
            }
            else
            {
                new ViewModels.MessageOverlayVM($"{GUIStrings.ServiceConnectionRequired}  {GUIStrings.SystemShutdownWarning}", mInfo, () => Shutdown("Initialize join service failed")).Launch();
            }
        }

        protected void Shutdown(string reason)
        {
            // The shutdown event is published with ShutdownOS and the given reason only after the
            // warning overlay's callback runs.
            new ViewModels.MessageOverlayVM(GUIStrings.SystemShutdownWarning, mInfo, () => mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.ShutdownOS, reason))).Launch();
        }
    }
}
