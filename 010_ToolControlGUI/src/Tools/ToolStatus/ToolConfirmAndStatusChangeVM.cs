/*
 * Shows one tool's ID card next to a status editor and waits for the user to keep or revert the
 * status changes. The result goes to the caller's callback: true on save, false on undo or
 * inactivity timeout. While open, the overlay subscribes to the tool's change callbacks to refresh
 * the status view, and OnFinished removes that subscription. Diagnostics, cancel and skip-one
 * actions are enabled only when their callbacks are supplied, and cancel asks for confirmation
 * first. At most one message overlay is shown at a time, guarded by a lock and hard-cancelled when
 * this overlay finishes.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using Common;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.MassEdit;
using System.Windows.Input;
using System.Windows;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Database.Getters;
using ToolControlSystem.Enums;
using Database.DisplayClasses;
using System.Data.Common;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ToolConfirmAndStatusChangeVM : AbstractOverlayVM
    {
        /// <summary>
        /// Receives the tool plus true after a save, or false after an undo or timeout, always
        /// after OnFinished has run.
        /// </summary>
        private readonly Action<ToolDisplay, bool> mCallback;
        private readonly ToolDisplay mTool;
        private readonly Action mDiagnosticsCallback;
        private readonly Action mCancelCallback;
        private readonly Action mSkipOneCallback;
        private string mSecondaryInstructions;
        private MessageOverlayVM mMessageOverlay;
        /// <summary>
        /// Serialises creating, clearing and hard-cancelling mMessageOverlay, which are reached
        /// from ShowOverlayMessage, the message's close callback and OnFinished.
        /// </summary>
        private readonly object mMessageOverlayLock = new object();

        public ToolChangeStatusVM StatusChange { get; }
        public ToolIdCardVM IdCard { get; }
        public ICommand SaveChangesCommand { get; }
        public ICommand UndoChangesCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand SkipOneCommand { get; }
        public string PrimaryInstructions { get; }
        public string SecondaryInstructions
        {
            get { return mSecondaryInstructions; }
            set
            {
                mSecondaryInstructions = value;
                OnPropertyChanged("SecondaryInstructions");
            }
        }
        public bool EnableStandardResponse { get; }
        /// <summary>
        /// True exactly when customCancelText is non-null, so the view can show the custom cancel
        /// only when there is text for it.
        /// </summary>
        public bool EnableCustomCancel { get; }
        public string CustomCancelMessage { get; }

        public ToolConfirmAndStatusChangeVM(
            ToolDisplay returnTool,
            IDisplayManagerInfo info,
            ToolDisplayCache toolDisplayCache,
            bool[] toolPermissions,
            Action<ToolDisplay, bool> callback,
            int inactivityTimeoutSeconds = 0,
            string primaryInstructionsOverride = null,
            string secondaryInstructionsOverride= null,
            bool enableStandardResponse = true,
            string customCancelText = null,
            Action diagnosticsCallback = null,
            Action cancelCallback = null,
            Action skipOneCallback = null) : base(info, inactivityTimeoutSeconds)
        {
            mCallback = callback;

            mTool = returnTool;
            mDiagnosticsCallback = diagnosticsCallback;
            mCancelCallback = cancelCallback;
            mSkipOneCallback = skipOneCallback;

            // Without overrides, the default drop-off prompts are used.
            PrimaryInstructions = primaryInstructionsOverride ?? GUIStrings.ToolDropOffStatusSelectPrompt;
            SecondaryInstructions = secondaryInstructionsOverride ?? GUIStrings.PressCheckToContinue;
            EnableStandardResponse = enableStandardResponse;
            EnableCustomCancel = customCancelText != null;
            CustomCancelMessage = customCancelText;
            StatusChange = new ToolChangeStatusVM(Info, toolDisplayCache);
            // The tool and its permission flags are given to the status editor before its views
            // are built.
            StatusChange.ChangeTool(mTool, toolPermissions);
            StatusChange.CreateViews();
            // Registered under the class name so OnFinished can remove exactly this entry; a
            // change to the tool refreshes the status view while the overlay is open.
            mTool.ChangedCallbacks.Add(nameof(ToolConfirmAndStatusChangeVM), _ => StatusChange.Refresh());
            

            IdCard = new ToolIdCardVM(info);
            //limit searching for tools in this display if it is a drop off tool as the tool will never be found anywhere else
            if (mTool is DropOffToolDisplay)
            {
                IdCard.ChangeSelection(mTool, mTool.HomeLocationPath);
            }
            else
            {
                IdCard.ChangeSelection(mTool, mTool.LocationInfo);
            }

            SaveChangesCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ConfirmAndChangeStatusOfTool_SaveChangesCommandFailedToExecute, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = x =>
                {
                    SaveChangesCommandExecute();
                }
            };

            UndoChangesCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ConfirmAndChangeStatusOfTool_UndoChangesCommandFailedToExecute, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = x =>
                {
                    UndoChangesCommandExecute();
                }
            };

            // Enabled only when a diagnostics callback was passed in; the null-conditional invoke
            // keeps execution harmless otherwise.
            DiagnosticsCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolConfirmAndStatusDiagnosticsFailed, HandlerType.DisplayOverlay, false)
            {
                CanExecuteDelegate = x => mDiagnosticsCallback != null,
                ExecuteDelegate = x => mDiagnosticsCallback?.Invoke(),
            };

            // Does not cancel at once; it opens a confirmation dialog and acts only on a positive
            // answer.
            CancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolConfirmAndStatusCancelFailed, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => mCancelCallback != null,
                ExecuteDelegate = x => CancelCommandExecute(),
            };

            SkipOneCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolConfirmAndStatusSkipOneFailed, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => mSkipOneCallback != null,
                ExecuteDelegate = x => mSkipOneCallback?.Invoke(),
            };
        }

        public override void Activate()
        {
            // The select-status prompt sound is requested before base activation.
            Info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.VRCReturnToolSelectStatusPrompt));
            base.Activate();
        }

        protected override void OnFinished()
        {
            // Removing the refresh callback stops later tool changes from touching this finished
            // overlay's status view.
            mTool.ChangedCallbacks.Remove(nameof(ToolConfirmAndStatusChangeVM));
            lock (mMessageOverlayLock)
            {
                // An open message overlay is closed with this one so it is not left showing.
                mMessageOverlay?.HardCancel(OverlayFinishTypes.HardCancel);
            }
            base.OnFinished();
        }

        public void ShowOverlayMessage(string message)
        {
            lock (mMessageOverlayLock)
            {
                // While a message is showing, further messages are dropped rather than queued.
                if (mMessageOverlay == null)
                {
                    mMessageOverlay = new MessageOverlayVM(message, Info, OnMessageOverlayClosed);
                    mMessageOverlay.Launch();
                }
            }
        }

        private void OnMessageOverlayClosed()
        {
            lock (mMessageOverlayLock)
            {
                // Clearing the field lets the next ShowOverlayMessage call open a new message.
                mMessageOverlay = null;
            }
        }

        private void SaveChangesCommandExecute()
        {
            // Finishing first removes the tool subscription and closes any message before the
            // caller reacts to the result.
            OnFinished();
            mCallback?.Invoke(mTool, true);
        }

        private bool SaveUndoChangesCommandsCanExecute()
        {
            // Save and undo are never disabled.
            return true;
        }

        private void UndoChangesCommandExecute()
        {
            // Status edits are reverted on the tool before the caller is told the result was
            // false.
            mTool.UndoStatusChanges();

            OnFinished();
            mCallback?.Invoke(mTool, false);
        }

        protected override void OnInactivityTimerExpired()
        {
            Log.Write($"Inactivity timeout ({GetType().Name})");
            // FinishType is set before the undo path, so the finish is recorded as a timeout and
            // the callback still gets false.
            FinishType = OverlayFinishTypes.OverlayInactivityTimeout;
            UndoChangesCommandExecute();
        }

        private void CancelCommandExecute()
        {
            new DialogOverlayVM(GUIStrings.VerifyFlexHubToolReturnCancel, Info, OnCancelVerificationResponse, 0, false, 28).Launch();
        }

        private void OnCancelVerificationResponse(bool response)
        {
            // A negative answer leaves the overlay open and unchanged; this method itself does not
            // call OnFinished.
            if (response)
            {
                mCancelCallback?.Invoke();
            }
        }
    }
}
