using System;
using System.Linq;
using Common;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>Centralize Toolbox init error handler for logins and ready screen errors</summary>
    internal static class InitErrorHandlerToolbox
    {
        /// <summary>Handle hardware init error, this callback has a run diagnostics option.</summary>
        /// <param name="toolboxHardware">Toolbox hardware holding the init result</param>
        /// <param name="resultCallback">Callback to perform upon process completion</param>
        /// <param name="isLogInAttempt">True if calling method is a log in attempt, this changes the context of the error offering, since user not logged in yet</param>
        /// <returns>True if handled init error, false if not</returns>
        public static bool HandleHardwareInitError(ToolboxHardware toolboxHardware, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            //cancel button text stays the same no matter condition - always continue as is
            string cancelButtonText = isLogInAttempt ? GUIStrings.LogInNoHardwareAccess : GUIStrings.Continue;

            // Camera configuration conditions are checked first and return at once, so a pending
            // lock setup or calibration is only offered on a later pass.
            switch (toolboxHardware.InitializeResult.Condition)
            {
                case ConditionCodes.NoConfiguration:
                case ConditionCodes.MissingConfigFile:
                case ConditionCodes.CameraConfiguration:
                    Log.Write("Camera configuration setup required, showing user option for quick access");

                    //offer the user the option to hit the diaglogue start button
                    new DiagnosticsButtonDialogVM(toolboxHardware.Info, toolboxHardware.InitializeResult, string.Concat(GUIStrings.NewCameraHardwareDetected, "\n", GUIStrings.ConfigurationProcessRequired), GUIStrings.JumpToProcessStartScreen, cancelButtonText, GUIStrings.Cancel, isLogInAttempt, (response) =>
                    {
                        // The camera config drawer heights button is the entry point passed on, so
                        // accepting the dialog jumps straight to that setup screen.
                        OnStartDiagnosticsResponse(response, ToolboxSystemChangesMenuVM.GetCameraConfigDrawerHeightsButton(toolboxHardware.Info, toolboxHardware), resultCallback);
                    }).Launch();
                    return true;
            }

            //Check with post init conditions that we haven't already checked
            var lockSetupRequired = toolboxHardware.AdditionalConditions.FirstOrDefault(r => r.Condition == ConditionCodes.LockSetupRequired);
            // Lock setup is only offered when the init result would not be hidden by it; any other
            // init condition returns false and leaves that condition to the caller.
            if(lockSetupRequired != null)
            {
                switch (toolboxHardware.InitializeResult.Condition)
                {
                    case ConditionCodes.Success:
                    case ConditionCodes.LockBoxNotResponding:
                    case ConditionCodes.CalibrationRequired:

                        //offer the user the option to hit the diaglogue start button
                        Action continueCallback = null;
                        // A login attempt gets no continue path, so declining only reports
                        // HardwareNotAvailable and does not re-run the handler.
                        if (!isLogInAttempt)
                        {
                            //if not a login attempt, allow them to just ignore it
                            continueCallback = () =>
                            {
                                // Removing the condition before re-entering stops the handler from
                                // offering lock setup again, so the recursion moves on to the
                                // remaining checks.
                                toolboxHardware.AdditionalConditions.Remove(lockSetupRequired);
                                HandleHardwareInitError(toolboxHardware, isLogInAttempt, resultCallback);
                            };
                        }

                        Log.Write("Lock timing setup required, showing user option for quick access");

                        new DiagnosticsButtonDialogVM(toolboxHardware.Info, lockSetupRequired, GUIStrings.LockBoard + ": " + GUIStrings.ConfigurationProcessRequired, GUIStrings.JumpToProcessStartScreen, cancelButtonText, GUIStrings.Cancel, isLogInAttempt, (response) =>
                        {
                            // The diagnostics menu button also gets a completion action that
                            // removes the condition and re-runs the handler, so a calibration
                            // still pending is offered after lock setup.
                            OnStartDiagnosticsResponse(response, ToolboxTroubleshootingMenuVM.GetLockDiagnosticsMenuButton(toolboxHardware.Info, toolboxHardware, () =>
                            {
                                toolboxHardware.AdditionalConditions.Remove(lockSetupRequired);
                                HandleHardwareInitError(toolboxHardware, isLogInAttempt, resultCallback);
                            }), resultCallback, continueCallback);
                        }).Launch();
                        return true;
                    default:
                        // Returning false here means the caller still sees the original init
                        // condition instead of a lock setup prompt.
                        Log.Write(Log.Type.Warning, $"Lock timing adjust is required, but not performing to avoid masking init result condition of {toolboxHardware.InitializeResult.Condition}");
                        return false;
                }
            }

            // A lock box that is not responding gets no dialog; the hardware is secured and is
            // reinitialized only if securing returns Success. No result is reported through
            // resultCallback on this path.
            if (toolboxHardware.InitializeResult.Condition == ConditionCodes.LockBoxNotResponding)
            {
                toolboxHardware.SecureHardware((result) => 
                {
                    if(result == ConditionCodes.Success)
                    {
                        toolboxHardware.Info.HardwareLayer.Reinitialize();
                    }
                });
                return true;
            }
            
            if(toolboxHardware.InitializeResult.Condition == ConditionCodes.CalibrationRequired)
            {
                Log.Write("Camera calibration required, showing user option for quick access");

                //offer the user the option to hit the diaglogue start button
                new DiagnosticsButtonDialogVM(toolboxHardware.Info, toolboxHardware.InitializeResult, GUIStrings.CalibrationProcessRequired, GUIStrings.JumpToProcessStartScreen, cancelButtonText, GUIStrings.Cancel, isLogInAttempt, (response) =>
                {
                    OnStartDiagnosticsResponse(response, ToolboxTroubleshootingMenuVM.GetCameraCalibrationMenuButton(toolboxHardware.Info, toolboxHardware), resultCallback);
                }).Launch();
                return true;
            }

            // False means none of the handled conditions applied and the caller must deal with the
            // init result itself.
            return false;
        }


        /// <summary>
        /// On response call back for start diagnostics option
        /// </summary>
        /// <param name="response">User response, null if dismissed</param>
        /// <param name="diagnosticsMenuItem">Menu item launched when the user accepts</param>
        /// <param name="resultCallback">Callback receiving the resulting condition</param>
        /// <param name="continueCallback">Callback invoked when the user declines</param>
        private static void OnStartDiagnosticsResponse(bool? response, IMenuButtonProvider diagnosticsMenuItem, Action<ConditionCodes> resultCallback, Action continueCallback = null)
        {

            // A null response, meaning the dialog was dismissed, is reported as Handled, the same
            // as acceptance, not as a cancel.
            if (response != null)
            {
                //launch the process screen if selected
                if ( (bool)response)
                {
                    diagnosticsMenuItem.SelectCommand.Execute(null);

                    if (resultCallback != null)
                        resultCallback.Invoke(ConditionCodes.Handled);
                }
                else
                {
                    // HardwareNotAvailable (go on without the hardware) is reported before continueCallback
                    // runs, so the caller sees it before any re-entry into the handler.
                    if (resultCallback != null)
                        resultCallback.Invoke(ConditionCodes.HardwareNotAvailable);

                    if(continueCallback != null)
                    {
                        continueCallback.Invoke();
                    }
                }
            }
            else
            {
                if (resultCallback != null)
                    resultCallback.Invoke(ConditionCodes.Handled);
            }
        }
    }
}
