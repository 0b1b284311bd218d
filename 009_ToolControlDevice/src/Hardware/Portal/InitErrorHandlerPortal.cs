/*
 * Decides what the portal does when hardware initialization did not succeed.
 * HandleHardwareInitError acts only on SetupRequired. In that case it launches a dialog offering
 * the badge reader setup screen, a secondary choice and cancel, and then returns true. Success and
 * every other condition return false without invoking resultCallback. The dialog's answer is
 * turned into a ConditionCodes value for resultCallback by OnStartDiagnosticsResponse. Finishing
 * badge reader setup runs OnBadgeReaderSetupComplete, which rechecks the reader and reinitializes
 * the hardware layer only if the check passes.
 */
using System;
using GuiShared.Diagnostics;
using ToolControlDevice.Hardware.Portal.UserControls;
using ToolControlGUI.HardwareInterfaces.WebCam;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Common;
using GuiShared.ViewModels;

namespace ToolControlDevice.Hardware.Portal
{
    /// <summary>
    /// a common error handler for the portal
    /// </summary>
    static class InitErrorHandlerPortal
    {
        /// <summary>
        /// isLogInAttempt picks the secondary button text: "log in without hardware access" during
        /// login, "continue" otherwise. It is also passed to the dialog.
        /// </summary>
        public static bool HandleHardwareInitError(PortalHardware portalHardware, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            bool canContinue = false;
            string secondaryButton;
            if(isLogInAttempt)
                secondaryButton = GUIStrings.LogInNoHardwareAccess;
            else
                secondaryButton = GUIStrings.Continue;

            switch (portalHardware.InitializeResult.Condition)
            {
                case ConditionCodes.Success:
                    break;

                case ConditionCodes.SetupRequired:
                    new DiagnosticsButtonDialogVM(portalHardware.Info,
                                portalHardware.InitializeResult,
                                GUIStrings.ConfigurationProcessRequired + " (" + GUIStrings.BadgeScanner + ")",
                                GUIStrings.JumpToProcessStartScreen,
                                secondaryButton,
                                GUIStrings.Cancel,
                                isLogInAttempt,
                                response => {
                                    // The setup menu button is created only once the user answers.
                                    // Its completion action is bound to this same portalHardware,
                                    // so finishing setup rechecks that instance.
                                    OnStartDiagnosticsResponse(response, PortalTroubleshootingMenuVM.GetBadgeReaderSetupMenuButton(portalHardware.Info, () => OnBadgeReaderSetupComplete(portalHardware)), resultCallback);
                                }).Launch();
                    canContinue = true;
                    break;

                default:
                    break;
            }
            return canContinue;
        }

        /// <summary>
        /// Maps the dialog answer to a result. true runs the setup menu command and reports
        /// ProcessCancelled. false reports HardwareNotAvailable. null also reports
        /// ProcessCancelled.
        /// </summary>
        private static void OnStartDiagnosticsResponse(bool? response, IMenuButtonProvider diagnosticsMenuItem, Action<ConditionCodes> resultCallback)
        {
            if (response != null)
            {
                if (response.Value == true)
                {
                    // After jumping to setup, the caller still receives ProcessCancelled rather
                    // than Success.
                    diagnosticsMenuItem.SelectCommand.Execute(null);
                    resultCallback?.Invoke(ConditionCodes.ProcessCancelled);
                }
                else
                    resultCallback?.Invoke(ConditionCodes.HardwareNotAvailable);
            }
            else
                resultCallback?.Invoke(ConditionCodes.ProcessCancelled);
        }

        

        private static void OnBadgeReaderSetupComplete(PortalHardware hardware)
        {
            // If badge reader setup complete clear the flag and refresh hardware
            var monitor =
            new DiagnosticTestMonitor(
                1,
                GUIStrings.BadgeScanner,
                ConditionLocations.ePortalScanner,
                false, false);
            // The check writes its outcome into the monitor. Only a Success result there triggers
            // Reinitialize; a null result or any other condition just logs.
            PortalHardware.CheckForBadgeReaderSetupRequired(hardware.Info, monitor);
            if (monitor.Result?.Condition == ConditionCodes.Success)
            {
                Log.Write("Badge reader setup cleared, re-initializing hardware");
                hardware.Info.HardwareLayer.Reinitialize();
            }
            else
                Log.Write("Badge reader setup not cleared");
        }
    }
}
