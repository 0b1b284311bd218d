/*
 * Decides whether a locker hub hardware initialization result needs a user dialog, and returns
 * true only when one was launched. For DiagnosticsProcessRequired it opens a dialog that offers to
 * jump to door configuration, continue, or cancel. The dialog's answer is later mapped to a
 * ConditionCodes value for resultCallback. Every other condition returns false without calling
 * back.
 */
using System;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub
{
    internal class InitErrorHandlerLockerHub
    {
        public static bool HandleHardwareInitError(ConditionInfo initializeResult, IDeviceInfo deviceInfo,
            ILockerHubMainHw lockerHubHardware, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            // During a login attempt the second button offers login without hardware access;
            // otherwise it just continues.
            string secondButtonText = isLogInAttempt ? GUIStrings.LogInNoHardwareAccess : GUIStrings.Continue;

            switch (initializeResult.Condition)
            {
                case ConditionCodes.Success:
                {
                    return false;
                }
                case ConditionCodes.DiagnosticsProcessRequired:
                {
                    // GetDoorConfigurationButton sits inside the lambda, so the menu button is
                    // built only when a response arrives.
                    new DiagnosticsButtonDialogVM(deviceInfo, initializeResult,
                        (GUIStrings.ConfigurationProcessRequired + "\n" + GUIStrings.ToolReturnDoorConfiguration),
                        GUIStrings.JumpToProcessStartScreen, secondButtonText,
                        GUIStrings.Cancel, isLogInAttempt, response => OnStartDiagnosticsResponse(response,
                            LockerHubSystemChangesMenuVM.GetDoorConfigurationButton(deviceInfo, lockerHubHardware),
                            resultCallback)).Launch();
                    // True means the dialog now owns the outcome, and resultCallback fires from
                    // its response.
                    return true;
                }
                // Success and every unlisted failure return false here with no callback, leaving
                // the result to the caller.
                default:
                    return false;
            }
        }

        /// <summary>
        /// A true response selects the door configuration menu item and reports ProcessCancelled,
        /// and a null response also reports ProcessCancelled.
        /// </summary>
        private static void OnStartDiagnosticsResponse(bool? response, IMenuButtonProvider diagnosticsMenuItem, Action<ConditionCodes> resultCallback)
        {
            if (response.HasValue)
            {
                if (response.Value)
                {
                    //Move to door configuration menu
                    diagnosticsMenuItem.SelectCommand.Execute(null);
                    // The initialization is reported as cancelled even though the user has moved
                    // on into configuration.
                    resultCallback?.Invoke(ConditionCodes.ProcessCancelled);
                }
                else
                {
                    // Choosing the second button (log in without hardware access) reports
                    // HardwareNotAvailable rather than success, since setup is still outstanding.
                    resultCallback?.Invoke(ConditionCodes.HardwareNotAvailable);
                }
            }
            else
            {
                resultCallback?.Invoke(ConditionCodes.ProcessCancelled);
            }
        }
    }
}
