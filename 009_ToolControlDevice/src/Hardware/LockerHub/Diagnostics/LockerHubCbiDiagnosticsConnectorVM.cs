/*
 * Shown after the control board fails to start; the technician can edit the board's IP address,
 * open the connection troubleshooting menu, retry initialization, or cancel. A retry builds a
 * CbiBoard.Initializer from the current address and the shared hardware wrapper and runs it in an
 * initializer overlay. OnInitializeResult then checks whether the wrapper holds hardware: if it
 * does, the callback gets that hardware, a diagnostics-only warning is shown and the overlay
 * closes; if not, an error is shown and the overlay stays open. Cancel sends null to the callback.
 */
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CbiBoard;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
    {
    public class LockerHubCbiDiagnosticsConnectorVM : AbstractStandardDeviceOverlayVM
        {
        /// <summary>
        /// Read when Finish runs, so an address edited through the bound property is the one used
        /// for the retry.
        /// </summary>
        private string mCbiIpAddress;

        private readonly IDeviceInfo mDeviceInfo;
        private readonly Action<IHardwareCommandExecuter> mCallback;

        public string CbiIpAddress
            {
            get => mCbiIpAddress;
            set { mCbiIpAddress = value; OnPropertyChanged( nameof( CbiIpAddress ) ); }
            }

        /// <summary>
        /// Created once and reused on every retry; OnInitializeResult reads its Hardware to judge
        /// success.
        /// </summary>
        private readonly CbiBoard.Initializer.HardwareWrapper mHardwareWrapper = new CbiBoard.Initializer.HardwareWrapper();

        public LockerHubCbiDiagnosticsConnectorVM( string startingIpAddress, Action<IHardwareCommandExecuter> callback, IDeviceInfo deviceInfo ) : base( GUIStrings.Error + ": " + GUIStrings.ControlBoard + " " + GUIStrings.Start + ". " + GUIStrings.CbiRetryConnectInstructions + " " + GUIStrings.PressCancelToExit, deviceInfo, HelpMenuKey.Undefined, false  )
            {
            mDeviceInfo = deviceInfo;
            mCallback = callback;
            mCbiIpAddress = startingIpAddress;
            }

        protected override bool DiagnosticsCommandCanExecute() => true;

        protected override void DiagnosticsCommandExecute()
            {
            new CbiConnectTroubleshootingMenuVM( mDeviceInfo ).Launch();
            }

        protected override bool FinishCommandCanExecute() => true;

        /// <summary>
        /// This does not close the overlay; base.FinishCommandExecute runs only from
        /// OnInitializeResult on success.
        /// </summary>
        protected override void FinishCommandExecute()
            {
            new HardwareInitializerOverlayVM( new CbiBoard.Initializer( CbiIpAddress, mHardwareWrapper ), OnInitializeResult, GUIStrings.Initializing + ": " + GUIStrings.ControlBoard + " (" + GUIStrings.Diagnostics + ")", mDeviceInfo.Device.SerialNumber, Info ).Launch();
            }

        protected override void CancelCommandExecute()
            {
            // Null tells the caller that no hardware was obtained.
            mCallback?.Invoke(null);
            base.CancelCommandExecute();
            }

        private void OnInitializeResult( ConditionInfo result )
            {
            // Success is judged by the wrapper holding hardware, not by the result code, which is
            // only shown on failure.
            if( mHardwareWrapper.Hardware != null )
                {
                mCallback?.Invoke( mHardwareWrapper.Hardware );
                new MessageOverlayVM( GUIStrings.CbiUsedForDiagnosticsOnlyWarning, mDeviceInfo, null ).Launch();
                base.FinishCommandExecute();
                }
            else
                new ErrorMessageOverlayVM( result, mDeviceInfo, null ).Launch();
            }
        }
    }
