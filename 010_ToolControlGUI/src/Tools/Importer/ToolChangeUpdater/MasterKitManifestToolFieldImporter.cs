/*
 * Specializes the tool-field import for a Master Kit Manifest sheet, where rows name a foam pocket
 * by item number and drawer instead of by tool ID. Before import the user picks an optical
 * toolbox; GetPermissionLocationId blocks until the picker answers and stores the chosen device
 * location. SpecificPreLoopPrep then loads that device's pockets. For each row marked 'X' in the
 * tool-in-foam column, SpecificGetToolToUpdate parses the item and drawer numbers, finds the
 * matching pocket and returns the tool in it. An unmatched pocket prompts the user to skip the row
 * or cancel the import.
 */
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using ToolControlGUI.Locations;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    internal class MasterKitManifestToolFieldImporter : AbstractToolFieldImporter
    {
        /// <summary>
        /// Built once from the localized label when the type is initialized, then passed to the
        /// base class as the display name.
        /// </summary>
        public static string DISPLAY_NAME = $"Master Kit Manifest: {GUIStrings.ToolFieldUpdater}";

        protected override string mExpectedSheetName { get; } = "MKM";

        /// <summary>
        /// Tag has an id here but is not among the fields offered in
        /// PreLaunchProcessingAndProvideFields.
        /// </summary>
        protected override int CustomerIdFieldId { get; } = (int)MkmToolFieldUpdaterImportMappableFields.CustomerId;
        protected override int SerialNumberFieldId { get; } = (int)MkmToolFieldUpdaterImportMappableFields.SerialNumber;
        protected override int TagFieldId { get; } = (int)MkmToolFieldUpdaterImportMappableFields.Tag;

        /// <summary>
        /// The chosen toolbox's location id, -1 while none is chosen. It is set by
        /// GetPermissionLocationId and read by SpecificPreLoopPrep, so the selection must happen
        /// before the import loop.
        /// </summary>
        private int mDeviceLocationId;

        public MasterKitManifestToolFieldImporter(IDisplayManagerInfo info) : base(info, DISPLAY_NAME)
        {

        }

        /// <summary>
        /// Shows the optical toolbox picker with the required permissions and waits on a reset
        /// event until the picker's callback runs. The callback signals the event in finally, so
        /// the wait ends even if storing the choice throws. A null selection leaves the id at -1,
        /// which becomes a ProcessCancelled exception. A real selection also sets the warning text
        /// that names the device as name/customer ID.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            // Reset on every call so a selection from an earlier call cannot be reused after a
            // cancel.
            mDeviceLocationId = -1;

            using (var resetEvent = new ManualResetEvent(false))
            {
                var pickLocationVM = new OpticalToolBoxLocationPickerVM(
                    mInfo,
                    $"{GUIStrings.Select}: {GUIStrings.OpticalToolbox}",
                    mInfo.CurrentLocation.Id,
                    GetRequiredPermissions(),
                    (selectedDevice) =>
                    {
                        try
                        {
                            if (selectedDevice != null)
                            {
                                mDeviceLocationId = selectedDevice.Id;
                                WarningMessageLines = new List<string> { GUIStrings.MasterKitManifestToolFieldImporterWarning, GUIStrings.ImportUpdaterWarning };
                                WarningContinueLines = new List<string> { GUIStrings.Update, selectedDevice.Name + "/" + selectedDevice.CustomerId };
                            }
                            else
                            {
                                Common.Log.Write("No device selected ... process cancelled.");
                            }
                        }
                        finally
                        {
                            resetEvent.Set();
                        }
                    }
                );
                pickLocationVM.Launch();

                resetEvent.WaitOne();
            }

            if(mDeviceLocationId == -1)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ImportExecuteLocation, "User cancelled at device selection"));
            }

            return mDeviceLocationId;
        }

        /// <summary>
        /// Fields the user can map to sheet columns. SpecificGetColumnIndexes requires ItemNumber,
        /// DrawerNumber and ToolInFoam; CustomerId and SerialNumber are updated only if mapped.
        /// </summary>
        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.ItemNumber, GUIStrings.ItemNumber),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.DrawerNumber, GUIStrings.Drawer),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.ToolInFoam, GUIStrings.ToolInFoam),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.CustomerId, GUIStrings.CustomerId),
                new NameId((int)MkmToolFieldUpdaterImportMappableFields.SerialNumber, GUIStrings.SerialNumber),
            };
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.MasterKitManifestToolFieldImporter_SelectHeaderRowCommand;

        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.MasterKitManifestToolFieldImporter_HeaderChoiceChangeCommand;

        public override ConditionLocations ImportExecuteLocation => ConditionLocations.MasterKitManifestToolFieldImporter_Import;

        private int mItemNumberColumn;
        private int mDrawerNumberColumn;
        private int mToolInFoamColumn;
        /// <summary>
        /// All three pocket-locating columns are mandatory. A missing one stops the import and
        /// names the column by its display name from Fields, or by the enum name if Fields has no
        /// entry.
        /// </summary>
        protected override void SpecificGetColumnIndexes(NameId[] mappedColumns)
        {
            int GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields field)
            {
                var idx = FindMappedColumn((int)field, mappedColumns);
                if (idx < 0)
                {
                    var colName = Fields.FirstOrDefault((f) => f.Id == (int)field)?.DisplayName ?? field.ToString();

                    throw new ToolControlException(
                        new ConditionInfo(
                            ConditionCodes.InvalidConfiguration,
                            ImportExecuteLocation,
                            "Import/Update must include " + colName + " column"
                        )
                    );
                }
                return idx;
            }
            mItemNumberColumn = GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields.ItemNumber);
            mDrawerNumberColumn = GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields.DrawerNumber);
            mToolInFoamColumn = GetRequiredColumnIndex(MkmToolFieldUpdaterImportMappableFields.ToolInFoam);
        }

        private List<WcfPocket> mPockets;
        /// <summary>
        /// Loads the selected device's pockets once, so each row is matched in memory rather than
        /// by a query per row.
        /// </summary>
        protected override void SpecificPreLoopPrep(System.Data.Common.DbConnection dbConnection)
        {
            var pocketGetter = new WcfPocketGetter(dbConnection);
            mPockets = pocketGetter.FilterByDeviceLocation(mDeviceLocationId);
        }

        /// <summary>
        /// A row not marked exactly 'X' returns null and is ignored; the check is case-sensitive,
        /// so 'x' or a blank cell also skips the row.
        /// </summary>
        protected override WcfTool SpecificGetToolToUpdate(DataRow r, WcfToolGetter toolGetter)
        {
            if (GetOptionalStringField(r, mToolInFoamColumn, null) != "X")
            {
                return null;
            }

            // Reads a required cell and parses the text after its last dash as an integer:
            // 'S-0042' gives 42, 'DRAWER-07' gives 7, and '15' with no dash gives 15. Text such as
            // 'S-' or 'DRAWER-A' fails and throws InvalidFormat quoting the expected pattern. The
            // raw text comes back through stringToParse for use in messages.
            int GetRequiredItemOrDrawerNumberOrThrow(int columnIdx, FieldTypes field, ConditionLocations location, string expectedFormat, out string stringToParse)
            {
                stringToParse = GetRequiredStringField(r, columnIdx, field, location);
                if (!int.TryParse(stringToParse.Split('-').Last(), out var val))
                {
                    var valError = new ValidationError(-1, ValidationErrorTypes.InvalidFormat, field, stringToParse, $"Expected format = {expectedFormat}; Actual={stringToParse}");
                    throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError> { valError });
                }
                return val;
            }

            var itemNumberInt = GetRequiredItemOrDrawerNumberOrThrow(mItemNumberColumn, FieldTypes.ItemNumber, ImportExecuteLocation, "S-####", out var itemNumber);
            var drawerNumberInt = GetRequiredItemOrDrawerNumberOrThrow(mDrawerNumberColumn, FieldTypes.DrawerNumber, ImportExecuteLocation, "DRAWER-##", out var drawerNumber);

            // A pocket matches when both its foam file S-number and its drawer equal the parsed
            // values; the first match is used.
            var pocketFound = mPockets.FirstOrDefault((p) => (p.FoamFileSNumber == itemNumberInt) && (p.Drawer == drawerNumberInt));
            if(pocketFound == null)
            {
                // Blocks on the dialog until its callback stores the answer and releases the wait.
                // A true answer skips the row by returning null; false throws ProcessCancelled,
                // which ends the whole import.
                var skipIt = false;
                var errMsg = $"{GUIStrings.ItemNotFound} ({itemNumber}/{drawerNumber})";
                using(var resetEvent = new ManualResetEvent(false))
                {
                    var dialog = new DialogOverlayVM(errMsg, mInfo, (ans) => { skipIt = ans; resetEvent.Set(); }, $"{GUIStrings.Skip} - {itemNumber}", $"{GUIStrings.Cancel}");
                    dialog.Launch();
                    resetEvent.WaitOne();
                }
                if (skipIt)
                {
                    return null;
                }
                else
                {
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ImportExecuteLocation, errMsg));
                }
            }

            var tool = toolGetter.GetByPocketId(pocketFound.ID);

            // A known pocket with no tool is an error rather than a skip; the error names the
            // pocket by its item and drawer text.
            if(tool == null)
            {
                var valErr = new ValidationError(
                    updatedId: pocketFound.ID,
                    validationErrorType: ValidationErrorTypes.IdNotFound,
                    fieldId: FieldTypes.ToolId,
                    updatedField: itemNumber + "/" + drawerNumber,
                    detailMessage: "ToolID not found for pocket " + itemNumber + "/" + drawerNumber
                );
                throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError> { valErr });
            }

            return tool;
        }
    }
}
