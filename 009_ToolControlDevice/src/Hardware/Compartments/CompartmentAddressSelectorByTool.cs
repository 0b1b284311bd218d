/*
 * Lets the user pick a compartment by choosing the tool stored in it. Start reads tool displays
 * for the device's inventory location from the database and keeps only tools that are not in a kit
 * and have compartment info. It shows them in a single-select list. The picked tool's compartment
 * number goes to the callback. A missing number or a failure in the handler goes back as a
 * condition instead.
 */
using Database;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Compartments
{
    public class CompartmentAddressSelectorByTool 
        : ICompartmentAddressSelector
    {
        private readonly IDeviceInfo mDeviceInfo;

        public CompartmentAddressSelectorByTool(IDeviceInfo deviceInfo)
        {
            this.mDeviceInfo = deviceInfo;
        }

        public void Start(Action<CompartmentAddressSelection> callback)
        {           
            List<ToolDisplay> toolDisplays;
            // ToList runs inside the using block, so the query finishes while the connection is
            // still open; the selection dialog only sees the finished list after the connection is
            // disposed.
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                toolDisplays = new ToolDisplayGetter(connection, mDeviceInfo.UserDefinedFieldCache)
                    .FilterByLocationId(mDeviceInfo.Device.InventoryLocationId)
                    .Where(t => !t.IsInKit && t.CompartmentInfo != null).ToList();
            }
            // This lambda runs only after the user picks an entry, so the callback never fires
            // during Start itself.
            new ToolSingleSelectVM(GUIStrings.SelectItemForCompartmentSwap, mDeviceInfo, 
                toolDisplays, (t) =>
                {
                    var doThis = new Action(
                        () =>
                        {
                            // A null tool, or one whose compartment has no number, is reported as
                            // a CompartmentDeleteConfirmFalse condition rather than an address.
                            if (t?.CompartmentInfo?.CompartmentNumber == null)
                            {
                                callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.CompartmentDeleteConfirmFalse, ConditionLocations.CompartmentSelectByTool)));
                            }
                            else 
                            {
                                callback.Invoke(new CompartmentAddressSelection(t.CompartmentInfo.CompartmentNumber, false, true));
                            }
                        }
                    );
                    var onFailure = new Action(
                        () =>
                        {
                            callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.CantUseCompartmentOperation, ConditionLocations.CompartmentSelectByTool)));
                        }
                    );
                    // Both actions go to ExceptionDisplayHandler under the CompartmentSelectByTool
                    // location; onFailure reports CantUseCompartmentOperation through the same
                    // callback.
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentSelectByTool, mDeviceInfo, doThis, onFailure);
                }).Launch();
        }
    }
}
