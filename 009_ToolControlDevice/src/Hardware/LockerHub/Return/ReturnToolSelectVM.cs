using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Return
{
    /// <summary>
    /// Tool Selection Replacement behavior
    /// 
    /// NotSelectedToolsList is the list of selectable tools in the left column.  Any time that a tool is scanned its id is checked against
    /// the NotSelectedToolsList first, if there's a match by id it goes directly into the checkmarked list.  If the id is not in the 
    /// NotSelectedToolsList then HandleOffListToolScan is called.  This method for the ReturnToolSelectVM has the following behavior:
    /// * If the tool is not issued in Fastener, play the ding sound with the message "That tool is not issued."
    /// * If the tool is issued, but is not in a compartment, play the ding sound with the message "The selected tool is not in a narrow 
    ///   locker cabinet."  This kind of thing is corrected when the barcode data is corrected to what it should be, either by a Fastener 
    ///   LT machine, a BarcodeDevice machine, or with a mouse and keyboard.
    /// * If the tool is issued for the user, but that user isn't at the machine, play the ding sound and add all tools issued to the person 
    ///   who has the scanned tool to the left list, then select the scanned tool.  This handles the multi return user missing information 
    ///   issue, and leaves the system ready to return the tools for that person.
    /// </summary>
    internal class ReturnToolSelectVM : AbstractLockerHubToolSelectVM
    {
        /// <summary>
        /// This is the permission index checked in CurrentEmployeePermissionsAtDevice. A user who
        /// holds it may return tools issued to another employee.
        /// </summary>
        private const int ListAllBoughtOutToolsAvailableToAnyEmployee = 782;

        /// <summary>
        /// This list is looked up when an off-list scan needs the full tool record and that owner's
        /// other tools.
        /// </summary>
        private readonly List<ToolDisplay> mFullToolsInCompartmentsList;
        /// <summary>
        /// fullToolsInCompartmentsList is searched when a scanned tool is not in the list.
        /// </summary>
        public ReturnToolSelectVM(IDeviceInfo info, List<ToolDisplay> candidateTools, List<ToolDisplay> selectedTools, List<ToolDisplay> fullToolsInCompartmentsList,
            bool selectAllEnabled, Action<List<ToolDisplay>> acceptCallback, int inactivityTimeoutSeconds = 0)
            : base(info, $"{GUIStrings.Select}: {GUIStrings.Tools}", candidateTools, selectedTools, acceptCallback, selectAllEnabled, true, true, inactivityTimeoutSeconds)
        {
            mFullToolsInCompartmentsList = fullToolsInCompartmentsList;
        }


        /// <summary>
        /// The tool was not in the list, do overrides, etc. for this machine.
        /// </summary>
        protected override void HandleOffListToolScan(ToolDisplay tool)
        {
            // If a tool isn't in the NotSelectedToolsList, and was scanned, then handle the different scenarios in here.

            // If the tool is not issued in Fastener, play the ding sound and display the popup "That tool is not issued."
            if (tool.IsIssued)
            {
                // The tool is issued, now we must consider whether this person is at the machine:
                if (tool.CompartmentInfo != null && !tool.IsInKit)
                {
                    bool toolIssuedForThisPerson = false;
                    // The tool counts as the user's own if it is issued to this employee's id. If
                    // it is not, the override permission below can still allow it.
                    if (tool.IsIssuedForEmployee(Info.CurrentEmployee.Id))
                    {
                        // This tool is issued for the person logged in, by id they must be the same, that's what we want.
                        toolIssuedForThisPerson = true;
                    }
                    else if (mDeviceInfo.CurrentEmployeePermissionsAtDevice[ListAllBoughtOutToolsAvailableToAnyEmployee])
                    {
                        // Override permission to check out any bought out tool
                        toolIssuedForThisPerson = true;
                    }
                            
                    // If the tool is issued to someone else and the user has no override, nothing
                    // happens at all, not even a sound.
                    if (toolIssuedForThisPerson)
                    {
                        // It's issued for the person, and in a compartment and not issued to a kit. Select the tool.
                        ToolDisplay fullTool = mFullToolsInCompartmentsList.FirstOrDefault(t => t.Id == tool.Id);
                        // If the tool is not in the full compartment list, the scan is ignored
                        // without a sound.
                        if (fullTool != null)
                        {
                            // play the "Returning for user X message and sound"
                            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Ding, String.Format(GUIStrings.ReturningForUserX, tool.IssuedTool.Employee.DisplayName)));
                            // Move all tools for that user from the full tools in compartments list to the not selected list without playing the whee up sound:
                            NotSelectedCollection.AddRange(mFullToolsInCompartmentsList.Where(t => t.IsIssuedForEmployee(tool.IssuedTool.Employee.Id) && t.CompartmentInfo != null).ToList(), false);
                            // Move the single tool to the selected list, play a sound (could be the base logic above that does this):
                            SelectCommandExecute(fullTool);
                        }
                    }
                }
                else
                {
                    // The tool is issued for the current user in fastener, but not in kitted in a locker hub, so stop the current overlay, show this popup:
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Ding, GUIStrings.ToolNotAssignedToCompartment));
                }
            }
            else
            {
                // If the tool is not issued at all, only the message is shown and neither list
                // changes.
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Ding, GUIStrings.ToolIsNotIssued));
            }
        }

        /// <summary>
        /// This plays the whee-up sound whenever a processed scan is about to select a tool.
        /// </summary>
        protected override void OnProcessedScanWillSelect()
        {
            // Play the whee-up sound
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.WheeUp));
        }
    }
}
