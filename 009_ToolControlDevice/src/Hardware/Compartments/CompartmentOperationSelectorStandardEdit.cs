/*
 * Builds the menu of edit operations for one compartment and returns the user's choice through the
 * callback as a CompartmentOperationSelection. Which options appear depends on the compartment
 * type, on whether the device supports drop-off compartments, and on whether inventory is already
 * assigned. A Cancel option is added for every type. Dismissing the dialog reports
 * CompartmentDeleteConfirmFalse, while choosing Cancel reports CompartmentEditCancelled. Deleting
 * a tambour bin goes through a second confirmation overlay before the callback fires.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Compartments
{
    public class CompartmentOperationSelectorStandardEdit
        : ICompartmentOperationSelector
    {
        private readonly IDeviceInfo mDeviceInfo;

        public CompartmentOperationSelectorStandardEdit(IDeviceInfo deviceInfo)
        {
            this.mDeviceInfo = deviceInfo;
        }

        public void Start(WcfCompartment targetCompartment, 
            ToolDisplay existingCompartmentInventory, ToolDisplay newCompartmentInventory, 
            bool supportsDropOffCompartments, bool toolSelectedInsteadOfCompartment, Action<CompartmentOperationSelection> callback)
        {            
            var optionList = new List<ScreenObjectSelectorDisplay>();
            // Any type not listed below gets no type-specific options, so the menu holds only
            // Cancel.
            switch (targetCompartment.Type)
            {
                case CompartmentTypes.FlexHub_DropOff:
                {
                    // Converting a drop-off compartment back to inventory sends FlexHub_Inventory
                    // as the resulting type, with no condition attached.
                    optionList.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(1, GUIStrings.Change + " " + GUIStrings.DropOff + " => " + GUIStrings.Inventory), x => {
                        callback?.Invoke(new CompartmentOperationSelection(null, true, CompartmentTypes.FlexHub_Inventory, false));
                    }, mDeviceInfo));
                }
                    break;
                // Tambour bins and locker inventory share one option list; the checks inside narrow by type.
                case CompartmentTypes.RotaryTambour_Inventory:
                // Both cases share one block; the checks inside it narrow the options by type.
                case CompartmentTypes.FlexHub_Inventory:
                {
                    // Conversion to drop-off is offered only for inventory compartments and only
                    // when the device supports them, never for tambour bins.
                    if (supportsDropOffCompartments && targetCompartment.Type == CompartmentTypes.FlexHub_Inventory)
                    {
                        optionList.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(2, GUIStrings.Change + " " + GUIStrings.Inventory + " => " + GUIStrings.DropOff), x => {
                            // Sends FlexHub_DropOff as the resulting type, with the second
                            // argument false.
                            callback?.Invoke(new CompartmentOperationSelection(null, false, CompartmentTypes.FlexHub_DropOff, false));
                        }, mDeviceInfo));
                    }
                    // Change and Remove both keep the compartment's current type. Only the second
                    // argument tells them apart: true here and false for Remove.
                    optionList.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(3, GUIStrings.ChangeAssignedInventory), x => {
                            callback?.Invoke(new CompartmentOperationSelection(null, true, targetCompartment.Type, false));
                        }, mDeviceInfo));
                    // Remove is offered only when inventory is currently assigned.
                    if (existingCompartmentInventory != null)
                    {
                        optionList.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(4, GUIStrings.RemoveAssignedInventory), x => {
                            callback?.Invoke(new CompartmentOperationSelection(null, false, targetCompartment.Type, false));
                        }, mDeviceInfo));
                    }
                    // Only tambour bins can be deleted here.
                    if (targetCompartment.Type == CompartmentTypes.RotaryTambour_Inventory)
                    {
                        optionList.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(5, GUIStrings.Delete), x => {
                            // With no inventory the extra line is empty. An issued tool adds
                            // UserCantReturnIssuedToolWarning, and anything else adds
                            // CurrentInventoryIssuedToYouWarning. Each warning ends in a newline
                            // so AreYouSure starts on its own line.
                            var recommendStatement = existingCompartmentInventory == null ? "" : existingCompartmentInventory.IsIssued ? GUIStrings.UserCantReturnIssuedToolWarning + "\n" : GUIStrings.CurrentInventoryIssuedToYouWarning + "\n";
                            new DialogOverlayVM($"{GUIStrings.TambourBinDeleteWarning}\n{recommendStatement}{GUIStrings.AreYouSure}", mDeviceInfo, (r) =>
                            {
                                var bailMessage = ConditionCodes.CompartmentDeleteConfirmFalse;
                                // Confirming (r true) sends no condition and true as the last
                                // argument. Cancelling sends a CompartmentDeleteConfirmFalse
                                // condition and false.
                                callback?.Invoke(new CompartmentOperationSelection(r ? null : new ConditionInfo(bailMessage, ConditionLocations.CompartmentOperationStandardEdit), false, targetCompartment.Type, r));
                            }, GUIStrings.Delete, GUIStrings.Cancel).Launch();
                        }, mDeviceInfo));
                    }
                }
                    break;
            }

            // Appended after the switch, so Cancel is the last button for every compartment type.
            optionList.Add(new ScreenObjectSelectorDisplay(new ToolControlSystem.DisplayClasses.NameId(5, GUIStrings.Cancel), x => {
                var message = ConditionCodes.CompartmentEditCancelled;
                callback?.Invoke(new CompartmentOperationSelection(new ConditionInfo(message, ConditionLocations.CompartmentOperationStandardEdit), false, targetCompartment.Type, false));
            }, mDeviceInfo));

            // For compartment 12 the prompt reads the Compartment label, then "12:", then the
            // select-option text. When inventory exists, its grid data and description follow on
            // separate lines.
            var prompt = $"{GUIStrings.Compartment} {targetCompartment.CompartmentNumber}: {GUIStrings.SelectOptionPrompt}";
            if (existingCompartmentInventory != null)
            {
                prompt = $"{prompt}\n{GUIStrings.CurrentlyContains}:\n{existingCompartmentInventory.PrimaryGridData}\n{existingCompartmentInventory.ToolDescriptionString}";
            }

            // Every path, including dismissal, ends in exactly one callback invocation carrying
            // the target compartment's type.
            new DialogMultiButtonVM(mDeviceInfo, 
                                    prompt, 
                                    optionList,
                                    false,
                                    () => callback?.Invoke(new CompartmentOperationSelection(new ConditionInfo(ConditionCodes.CompartmentDeleteConfirmFalse, ConditionLocations.CompartmentOperationStandardEdit), false, targetCompartment.Type, false)),
                                    15).Launch();
        }
    }
}
