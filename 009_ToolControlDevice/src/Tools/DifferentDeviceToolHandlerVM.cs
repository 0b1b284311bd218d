/*
 * Overlay shown when a scanned tool is registered to another device, offering one option: transfer
 * the tool to this device. Activate runs the validation once and builds the single button, greying
 * it when transfer is not allowed. It then publishes Options and NumColumns and activates the base
 * overlay. Pressing the button either launches the responsibility transfer and finishes the
 * overlay, or shows the collected refusal reasons. Subclasses can change the extra validation, the
 * permission check, the launch step and the refusal message through the virtual members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Database;
using Database.Update;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Enums = ToolControlSystem.Enums;

namespace ToolControlDevice.Tools;

public class DifferentDeviceToolHandlerVM : ToolDisplayWithOptionsVM
{
    /// <summary>
    /// A separate reference to the device info, used for permissions, the database connection
    /// string, the current employee and the device location.
    /// </summary>
    protected readonly IDeviceInfo mDeviceInfo;
    private readonly string mToolTransferButtonLabel;
    /// <summary>
    /// Set by the validation in Activate and read when the button is pressed, so the decision
    /// reflects the tool's state at activation time.
    /// </summary>
    private bool mTransferAllowed;
    /// <summary>
    /// Holds the text shown to the user; it is written only when validation fails.
    /// </summary>
    private string mTransferForbiddenReasons = string.Empty;

    protected ToolDisplay mTool;

    public DifferentDeviceToolHandlerVM(
        ToolDisplay tool,
        IDeviceInfo deviceInfo,
        Action<OverlayFinishTypes> closedCallback,
        string toolTransferButtonLabel = null
    )
        : base(
            GUIStrings.ScannedToolBelongsToDifferentDevice,
            GUIStrings.Options,
            deviceInfo,
            tool,
            closedCallback: closedCallback
        )
    {
        mDeviceInfo = deviceInfo;
        mTool = tool;
        // A null label falls back to the default transfer label in Activate.
        mToolTransferButtonLabel = toolTransferButtonLabel;
    }

    public override void Activate()
    {
        Common.Log.Write(Common.Log.Type.Debug, "Tool does not belong to this device, showing user options");

        // Validation has to run before the button is built because the button's text colour
        // depends on the result.
        mTransferAllowed = ValidateTransfer(mTool);

        List<ScreenObjectSelectorDisplay> internalSelectionList =
        [
            new ScreenObjectSelectorDisplay(
                mToolTransferButtonLabel ?? GUIStrings.TransferToolToThisDevice,
                TransferHomeCommandSelected,
                mDeviceInfo,
                textColor: mTransferAllowed ? null : Color.DarkGray
            )
        ];
        Options = WrapOptionsInCommand(internalSelectionList);
        NumColumns = CalculateNumDisplayedButtonColumns();
        OnPropertyChanged(nameof(NumColumns));
        OnPropertyChanged(nameof(Options));

        base.Activate();
    }

    /// <summary>
    /// Every check runs, with no early return, so the message lists every failing rule. For
    /// example, a kit member that is not issued gives the header line plus two " - " lines. The
    /// subclass hook runs first; the later checks can only set valid to false, so a false result
    /// from the hook is kept.
    /// </summary>
    protected bool ValidateTransfer(ToolDisplay tool)
    {
        // The text starts with a header line, and each failed rule adds a " - reason" line.
        var errorStrBuilder = new StringBuilder(GUIStrings.CannotCompleteProcess + "\n");

        var valid = IsValidToTransfer(tool, errorStrBuilder);

        if (tool.IsInKit)
        {
            errorStrBuilder.AppendLine(" - " + GUIStrings.MemberOfKit);
            valid = false;
        }

        if (tool.PocketInfo != null)
        {
            errorStrBuilder.AppendLine(" - " + GUIStrings.CantMoveHomeLocationToolInPocket);
            valid = false;
        }

        if (!IssueBehaviorHelper.ValidToSwapForToolInstance(tool.MasterTool.IssueBehavior))
        {
            errorStrBuilder.AppendLine(
                " - " + GUIStrings.Tool + " " + GUIStrings.IssueBehavior + " " + GUIStrings.NotSupported
            );
            valid = false;
        }

        if (!tool.IsIssued)
        {
            errorStrBuilder.AppendLine(" - " + GUIStrings.ToolMustBeIssuedBeforeMovingToAnotherDevice);
            valid = false;
        }

        if (!HasPermissionToTransfer(tool))
        {
            errorStrBuilder.AppendLine(" - " + GUIStrings.InsufficientPermissions);
            valid = false;
        }

        // Reasons are stored and logged only on failure; a passing validation leaves the earlier
        // text untouched.
        if (!valid)
        {
            mTransferForbiddenReasons = errorStrBuilder.ToString();
            Common.Log.Write(mTransferForbiddenReasons);
        }

        return valid;
    }

    /// <summary>
    /// The employee needs a permission both in the device's per-permission flags, indexed by the
    /// enum value, and for the tool's home location in the location tree. Either the transfer
    /// permission or the checkout permission is enough.
    /// </summary>
    protected virtual bool HasPermissionToTransfer(ToolDisplay tool)
    {
        // && short-circuits, so the location tree query is skipped when the device flag is already
        // false.
        bool TwoLocationPermCheck(Enums.Permissions task, LocationTreeDb treeDb) =>
            mDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)task]
            && treeDb.PermissionCheck(mDeviceInfo.CurrentEmployee.Id, tool.HomeLocation.Id, task);
        // The connection is opened only for this check and is disposed when the method returns.
        using var dbConn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString);
        dbConn.Open();
        var treeDb = new LocationTreeDb(dbConn);

        // || means the checkout permission is queried only when the transfer permission fails.
        return TwoLocationPermCheck(Enums.Permissions.TransferToolsFromTo, treeDb)
            || TwoLocationPermCheck(Enums.Permissions.ToolsCheckout, treeDb);
    }

    /// <summary>
    /// Extension hook that passes by default. Overrides can add rules and append their own " - "
    /// lines to the builder.
    /// </summary>
    protected virtual bool IsValidToTransfer(ToolDisplay tool, StringBuilder transferForbiddenReasons)
    {
        return true;
    }

    private void TransferHomeCommandSelected()
    {
        if (mTransferAllowed)
        {
            LaunchTransferProcess();
            // Finishes the overlay only after a transfer was launched; a refused press leaves it
            // open.
            OnFinished();
        }
        else
            TellUserWhyTransferCannotLaunch();
    }

    protected virtual void LaunchTransferProcess()
    {
        // Moves responsibility for this one tool id from the tool's current device location to
        // this device's location, on behalf of the current employee.
        var transferVM = new ToolResponsibilityTransferVM(
            Info,
            new List<int>() { mTool.Id },
            mTool.ToolInfo.DeviceLocationID,
            mDeviceInfo.DeviceLocation.Id,
            mDeviceInfo.CurrentEmployee.Id,
            mDeviceInfo.UserDefinedFieldCache
        );
        transferVM.Launch();
    }

    protected virtual void TellUserWhyTransferCannotLaunch()
    {
        var messageVM = new MessageOverlayVM(mTransferForbiddenReasons, mDeviceInfo, null);
        messageVM.Launch();
    }

    /// <summary>
    /// Returning false stops a selection from closing the screen by itself; closing happens through
    /// OnFinished in the press handler.
    /// </summary>
    protected override bool IsSelectionTriggerScreenClose(ScreenObjectSelectorDisplay selection)
    {
        return false;
    }
}
