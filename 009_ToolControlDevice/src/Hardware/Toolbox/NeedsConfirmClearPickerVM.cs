/*
 * Lets the user confirm or correct which tool is in a pocket whose visual detection needs
 * confirmation. The first entry of the given set supplies the message text and the initial pocket
 * to outline, and the overlay opens in single-choice confirm mode. A selection either marks the
 * pocket to be cleared when the user does not know (after a follow-up prompt), or swaps pockets if
 * another tool was chosen, clears the needs-confirm status, logs the confirmation and marks the
 * tool confirmed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Common;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlOperations;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Prompt the user to determine which tool is in a specific pocket
    /// </summary>
    public class NeedsConfirmClearPickerVM : AbstractPickToolForPocket<ToolDetectDataNeedsConfirmClear>
    {
        /// <summary>
        /// Index 0 is the pocket under confirmation; the other entries are alternative choices.
        /// </summary>
        private readonly List<ToolDetectDataNeedsConfirmClear> mPocketsNeedingMatch;
        private GuiShared.ViewModels.MessageOverlayVM mUserMessageOverlay;

        /// <summary>
        /// VM for overlay messages warning the user that the visually detected
        /// contents of a pocket are incorrect
        /// </summary>
        /// <param name="confirmSet">Roi with data for tool confirmation. When display is rebuilt, one or more pockets corresponding to the given RoI may be removed,
        /// thus cancel if this pocket is no longer valid</param>
        public NeedsConfirmClearPickerVM(List<ToolDetectDataNeedsConfirmClear> confirmSet, ImageSource drawerImage, IDeviceInfo info, Action<bool> callback)
            : base(confirmSet,
            drawerImage,
            info, 
            GUIStrings.ConfirmToolPresentInPocket + ": " + confirmSet[0].DetectData.ToolData.DisplayName + "\n" + 
            GUIStrings.SelectCorrectToolInformation + ":", 
            GUIStrings.DontKnow,
            confirmSet[0].DetectData.PocketData.Cache.PocketID,
            callback, 
            defaultToSingleChoiceMode: true,
            singleChoiceMessage: GUIStrings.ReturnedToolWasNotConfirmed + "\n" +
                GUIStrings.ConfirmToolPresentInPocket + ": " + confirmSet[0].DetectData.ToolData.DisplayName)
        {
            // The base-constructor arguments index confirmSet[0], so an empty list throws before
            // this line runs.
            mPocketsNeedingMatch = confirmSet;
        }

        protected override void Finish(bool successfulFinish)
        {
            // A pending remove-tool prompt is hard-cancelled so it does not outlive the picker,
            // for example when cancel is pressed while it is shown.
            if (mUserMessageOverlay != null)
            {
                mUserMessageOverlay.HardCancel();
                mUserMessageOverlay = null;
            }
            base.Finish(successfulFinish);
        }

        protected override void SelectItemCommandExecute(ToolDetectDataNeedsConfirmClear selectedChoice)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                // A null parameter is only logged; the overlay stays open with no result.
                if (selectedChoice == null)
                {
                    Log.Write(Log.Type.Warning, "Did not expect null selection here");
                    return;
                }

                var drawerState = mPocketsNeedingMatch[0].DetectData;

                //user chose not to know contents
                if(selectedChoice.DetectData == null)
                {
                    drawerState.ClearNeedsConfirmIfIssued = true;

                    mUserMessageOverlay = new GuiShared.ViewModels.MessageOverlayVM(GUIStrings.RemoveToolToReassignPrompt, mInfo, () =>
                    {
                        Finish(true);
                    });
                    mUserMessageOverlay.Launch();
                    return;
                }

                var selectedToolDetect = selectedChoice.DetectData;
                //user make's a selection
                int? setForEmployeeId = null;

                // The employee from the needs-confirm status is captured before the status is
                // cleared so it can still be written to the event log.
                var statusDisplay = drawerState.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm);
                if (statusDisplay != null)
                {
                    setForEmployeeId = statusDisplay.Employee.Id;
                    statusDisplay.Clear();
                }

                // Same pocket ID as entry 0 means the proposed tool was confirmed; otherwise the
                // pocket contents are swapped with the chosen entry.
                if (drawerState.PocketData.Cache.PocketID == selectedToolDetect.PocketData.Cache.PocketID)
                {
                    Log.Write("User confirmed default selection");
                }
                else
                {
                    Log.Write("User selected different tool TO DO log info");
                    drawerState.SwapPockets(selectedToolDetect);
                }

                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.InformationConfirmed));

                // Issued-tool fields use null-conditional access, so a tool that is not issued
                // logs nulls for location, generic ID and work order.
                mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.ToolConfirmationLogBuilder.ToolInfoConfirmAccepted(
                    mInfo.EventInfo,
                    DateTime.UtcNow,
                    setForEmployeeId,
                    drawerState.ToolData.Id,
                    drawerState.ToolData.ToolInfo.HomeLocationID,
                    drawerState.ToolData.Drawer,
                    drawerState.ToolData.IssuedTool?.IssuedTool.LocationId,
                    drawerState.ToolData.IssuedTool?.IssuedTool.GenericId,
                    drawerState.ToolData.IssuedTool?.IssuedTool.WorkOrder,
                    null));

                //this tool is confirmed
                drawerState.Confirmed = true;
                drawerState.ManuallyConfirmed = true;

                // This path opened no message overlay, so Finish only closes the picker and
                // reports success.
                Finish(true);
            }, ConditionLocations.NeedsConfirmClearOverlaySelectOption);
        }
    }
}
