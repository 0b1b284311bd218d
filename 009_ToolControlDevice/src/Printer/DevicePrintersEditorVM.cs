/*
 * Overlay view model that lets the user edit the device's label and receipt printers through an
 * inner PrintersEditorVM. The inner editor reports changes through a callback, and that flag
 * enables Finish. Finish writes every printer parameter to the device database and then publishes
 * PrintersUpdateEvent. The mediator handles that event with the two static helpers here: it first
 * reloads the printers into the device parameters, then rebuilds the printer list from them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.Printers;
using static ToolControlDevice.Events;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlDevice.Printer;

public partial class DevicePrintersEditorVM : AbstractStandardDeviceOverlayVM, IStandardOverlay<PrintersEditorVM>
{
    // ==================================================== Members / Properties

    private readonly PrintersEditorVM mPrintersEditorVM;
    /// <summary>
    /// This is set only by the inner editor's change callback and gates both Finish and the save.
    /// </summary>
    private bool mIsChanged;
    private readonly IDeviceInfo mDeviceInfo;

    // ==================================================== Members / Properties

    #region Overlay members

    public bool IsHorizontallyMaximized => false;

    public PrintersEditorVM ContentVM => mPrintersEditorVM;

    #endregion

    public DevicePrintersEditorVM(IDeviceInfo info) : base(
        GUIStrings.Printers,
        info,
        0,
        false,
        0,
        false)
    {
        mDeviceInfo = info;
        TestInfo = info.IdAndTimeStamp();

        LocationTypes deviceLocationType = info.DeviceLocation.LocationType;

        // Receipt printer access comes from the current employee's permission at the device. Each
        // printer type is offered only if the device's location type supports it.
        mPrintersEditorVM = new PrintersEditorVM(
            info,
            isChanged => { mIsChanged = isChanged; },
            info.CurrentEmployeePermissionsAtDevice[(int)Permissions.ReceiptPrinter],
            SupportedPrinterTypes.Label_Zebra.IsSupported(deviceLocationType),
            SupportedPrinterTypes.Receipt_Zebra.IsSupported(deviceLocationType),
            SupportedPrinterTypes.Receipt_Generic.IsSupported(deviceLocationType),
            ReceiptPrinterTestCallback);
    }

    /// <summary>
    /// Prints a receipt without tools, headed Test, on the generic receipt printer.
    /// </summary>
    private void ReceiptPrinterTestCallback(string printerName)
    {
        // This builds a test receipt with no tools, headed Test and stamped with the employee and
        // location names, on the printer the user picked.
        new ReceiptMakerGeneric().PrintPortalReceipt(mDeviceInfo, "*** " + GUIStrings.Test + " ***", printerName, GUIStrings.Tool,
            null, null, mDeviceInfo.CurrentEmployee?.DisplayName, mDeviceInfo.DeviceLocation?.Name, null);
    }

    protected override bool FinishCommandCanExecute()
    {
        return mIsChanged;
    }

    protected override void FinishCommandExecute()
    {
        Info.ErrorHandlerFactory.Invoke(
            () =>
            {

                if (mIsChanged)
                {
                    // Each printer-type parameter is written once. A type missing from the update
                    // gets a null name and type, which clears that parameter.
                    List<PrinterConfig> printersUpdate = mPrintersEditorVM.GetPrinterUpdate();
                    using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        connection.Open();

                        var parameters = EnumHelpers.GetList<ParameterNamesDevice>().Where(x => x.IsPrinter()).ToList();
                        foreach (var n in parameters)
                        {
                            PrinterConfig config = printersUpdate.FirstOrDefault(pu => pu.Type.GetParameterNamesDevice() == n);

                            new DeviceParametersDb(
                                connection).UpdateSingleParameter(
                                n,
                                config?.Name,
                                null,
                                (int?)config?.Type,
                                null,
                                null);
                        }
                    }

                    // Publishing happens only after the database writes succeed, because an
                    // exception inside the invoked delegate skips it and also skips the base
                    // Finish.
                    Info.EventManager.GetEvent<PrintersUpdateEvent>().Publish(printersUpdate);
                }

                base.FinishCommandExecute();
            },
            ConditionLocations.AbstractOverlayVM);
    }

    public static void UpdateDeviceParameters(List<PrinterConfig> printers, WcfDeviceParameters parameters)
    {
        // The device's printers are cleared before being replaced, so a printer left out of the
        // list does not survive.
        parameters.ClearPrinters();
        parameters.UpdatePrinters(printers);
    }

    /// <summary>
    /// Updates the printer names based on the device parameters.
    /// </summary>
    /// <param name="deviceParameters"></param>
    /// <param name="printers"></param>
    public static void UpdatePrintersList(WcfDeviceParameters deviceParameters, List<PrinterConfig> printers)
    {
        // The caller's list is emptied and refilled in place, with each entry named by display
        // name and typed by Id.
        printers.Clear();

        deviceParameters.GetPrinters().ForEach(p =>
        {
            printers.Add(new PrinterConfig { Name = p.DisplayName, TypeInt = p.Id });
        });
    }

    public string TestInfo { get; }

    public bool DisplayTestInfo => true;
}
