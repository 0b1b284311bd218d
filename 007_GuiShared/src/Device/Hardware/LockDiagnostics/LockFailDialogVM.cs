/*
 * Backs the dialog shown when a lock state change fails. Retry is always offered, and Cancel,
 * Continue, Shutdown and Diagnostics depend on constructor flags. Retry, Cancel and Continue pass
 * the decision to the IDeviceStateChangeRetry item, while Shutdown publishes a hardware-fail
 * shutdown request. Each of these four sets ProcessIsActive, which disables every command until
 * RetryCallback clears it; Diagnostics does not. When an embedded display exists, the same choices
 * are mirrored there as a menu.
 */
using GuiShared.ViewModels;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using static GuiShared.Events;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public class LockFailDialogVM : AbstractOverlayBaseVM<IDeviceInfoBase>
    {
        private readonly IDeviceStateChangeRetry mItem;
        private readonly Action mDiagnosticsLaunchCallback;
        private readonly bool mInvokeCancelWhenDiagnosticsLaunched;
        private EmbeddedDisplayMenuController mEmbeddedDisplay;

        public ICommand RetryCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand ShutdownCommand { get; }
        public ICommand ContinueCommand { get; }

        private bool mProcessIsActive;
        public bool ProcessIsActive
        { 
            get => mProcessIsActive;
            set
            {
                mProcessIsActive = value;
                OnPropertyChanged(nameof(ProcessIsActive));
                // Refreshes all command states so the buttons reflect the new busy flag
                // immediately.
                Info.CommandFactory.RefreshCommandCanExecute();
            } 
        }

        public string ErrorMessage { get; }

        public string RetryMessage { get; }

        public bool EnableShutdown { get; }
        public bool EnableDiagnostics { get; }
        public bool EnableContinue { get; }
        public bool EnableCancel { get; }

        public string DeviceInfo { get; }

        public LockFailDialogVM(IDeviceInfoBase deviceInfo, string errorMessage, string retryMessage, IDeviceStateChangeRetry item, Action diagnosticsLaunchCallback, bool enableContinue = false, 
            bool enableShutdown = false, bool enableCancel = true, bool invokeCancelWhenDiagnosticsLaunched = false, bool enableDiagnostics = true) : base(deviceInfo)
        {
            mDiagnosticsLaunchCallback = diagnosticsLaunchCallback;
            mItem = item;
            ErrorMessage = errorMessage;
            RetryMessage = retryMessage;
            // The id and timestamp text is captured once, at construction.
            DeviceInfo = Info.IdAndTimeStamp(true);
            EnableContinue = enableContinue;
            // Diagnostics needs a callback to run, so a null callback disables it regardless of
            // the flag.
            EnableDiagnostics = enableDiagnostics && mDiagnosticsLaunchCallback != null;
            EnableShutdown = enableShutdown;
            EnableCancel = enableCancel;
            mInvokeCancelWhenDiagnosticsLaunched = invokeCancelWhenDiagnosticsLaunched;

            // Retry depends only on ProcessIsActive. The other four also need their Enable flag,
            // and all five are disabled while a choice is being processed.
            RetryCommand = Info.CommandFactory.Create(x => RetryCommandExecute(), this, x => x.ProcessIsActive, y => !y, ConditionLocations.LockFailDialogRetry, HandlerType.DisplayOverlay_Background, writeToLog: true);
            CancelCommand = Info.CommandFactory.Create(x => CancelCommandExecute(), this, x => x.ProcessIsActive, y => y.EnableCancel, (x, y) => !x && y, ConditionLocations.LockFailDialogCancel, HandlerType.DisplayOverlay_Background, writeToLog: true);
            DiagnosticsCommand = Info.CommandFactory.Create(x => DiagnosticsCommandExecute(), this, x => x.ProcessIsActive, y => y.EnableDiagnostics, (x, y) => !x && y, ConditionLocations.LockFailDialogDiagnostics, HandlerType.DisplayOverlay_Background, writeToLog: true);
            ShutdownCommand = Info.CommandFactory.Create(x => ShutdownCommandExecute(), this, x => x.ProcessIsActive, y => y.EnableShutdown, (x, y) => !x && y, ConditionLocations.LockFailDialogShutdown, HandlerType.DisplayOverlay_Background, writeToLog: true);
            ContinueCommand = Info.CommandFactory.Create(x => ContinueCommandExecute(), this, x => x.ProcessIsActive, y => y.EnableContinue, (x, y) => !x && y, ConditionLocations.LockFailDialogContinue, HandlerType.DisplayOverlay_Background, writeToLog: true);

            if (Info.EmbeddedDisplay != null)
            {
                // Menu order is Retry first, then Cancel, Continue, Shutdown and Diagnostics as
                // enabled; Retry uses the caller's retry message as its label.
                var items = new List<MainMenuItem> 
                { 
                    new MainMenuItem(RetryMessage, RetryCommand) };
                if (EnableCancel)
                {
                    items.Add(new MainMenuItem(GUIStrings.Cancel, CancelCommand));
                }
                if (EnableContinue)
                {
                    items.Add(new MainMenuItem(GUIStrings.Continue, ContinueCommand));
                }
                if (EnableShutdown)
                {
                    items.Add(new MainMenuItem(GUIStrings.Shutdown, ShutdownCommand));
                }
                if (EnableDiagnostics)
                {
                    items.Add(new MainMenuItem(GUIStrings.Diagnostics, DiagnosticsCommand));
                }

                // CancelCommand doubles as the embedded display's close action, so closing there
                // follows the same gating as the Cancel button.
                mEmbeddedDisplay = new EmbeddedDisplayMenuController(
                                Info, 
                                ErrorMessage,
                                items,
                                closeOverlayCommand: CancelCommand);
            }
        }

        public override void Activate()
        {
            Log.Write("Displaying LockFailDialogVM");
            base.Activate();
        }

        protected override void OnFinished()
        {
            if (mEmbeddedDisplay != null)
            {
                mEmbeddedDisplay.Dispose();
                mEmbeddedDisplay = null;
            }

            base.OnFinished();
        }


        private void RetryCommandExecute()
        {
            ProcessIsActive = true;
            mItem.Retry();
        }

        private void CancelCommandExecute()
        {
            ProcessIsActive = true;
            // Cancel(false) abandons the change, whereas Continue passes true to go on despite the
            // error.
            mItem.Cancel(false);
        }

        private void DiagnosticsCommandExecute()
        {
            // Diagnostics leaves ProcessIsActive untouched, so the dialog stays usable. When the
            // flag is set, it also cancels the item without continuing.
            mDiagnosticsLaunchCallback?.Invoke();
            if (mInvokeCancelWhenDiagnosticsLaunched)
            {
                mItem.Cancel(continueWithError: false);
            }
        }

        private void ShutdownCommandExecute()
        {
            ProcessIsActive = true;
            // The request names HardwareFailShutdown and this dialog as its source.
            Info.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.HardwareFailShutdown, "Lock fail dialog", true));
        }

        private void ContinueCommandExecute()
        {
            ProcessIsActive = true;
            mItem.Cancel(continueWithError: true);
        }

        public void RetryCallback()
        {
            // Clearing the flag re-enables the commands so another choice can be made.
            ProcessIsActive = false;
        }

        public void Close()
        {
            // Lets the owner close the dialog with the same cleanup, which disposes the embedded
            // menu.
            OnFinished();
        }
    }
}
