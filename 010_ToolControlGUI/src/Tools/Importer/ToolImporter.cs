/*
 * Turns the rows of a loaded spreadsheet table into tool change updates and runs them, building
 * parent/child kit hierarchies along the way. PreLaunchProcessingAndProvideFields must run first:
 * it opens a connection, records this device's inventory location, and creates the location and
 * units getters that ExecuteImport later dereferences. ExecuteImport restarts every getter with
 * the chosen column mapping and drains a queue of rows. For each row it resolves a parent, builds
 * one update per tool instance, and nests children into their parent's KitTools. It then checks
 * for orphans, handles kit templates, executes the update list and shows a result message through
 * an overridable hook.
 */
using Database;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Input;
using Common;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;
using System.Data;
using ToolControlSystem.LocalizedEnums;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.Importer
{
    public class ToolImporter : AbstractImporter
    {
        /// <summary>
        /// Serves as the permission location, the device location of every new tool, and the
        /// location passed to the updater; it is also compared with mLocalLocationId before large
        /// imports.
        /// </summary>
        protected int mDeviceLocationId;

        /// <summary>
        /// Null when no device record is returned for the current device, and that counts as remote
        /// in LargeImportWarning.
        /// </summary>
        protected int? mLocalLocationId;

        /// <summary>
        /// The location and units getters stay null until PreLaunchProcessing, because they need an
        /// open database connection; the other four are built in the constructor.
        /// </summary>
        internal ToolLocationGetter mToolLocationGetter;
        internal IssueBehaviorGetter mIssueBehaviorGetter;
        internal ParentGetter mParentGetter;
        internal QuantityGetter mQuantityGetter;
        internal UnitsGetter mUnitsGetter;
        internal PartNumberGetter mPartNumberGetter;

        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.ImporterSelectHeaderRow;
        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.ImporterHeaderChangeChoice;
        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.ToolImporterExecute;

        public override string DisplayName { get; } = GUIStrings.Tools;

        public ToolImporter(int deviceLocationId, IDisplayManagerInfo info,
            int? topLevelParentId = null,
            WcfToolsParentChild[] topLevelParentExistingChildren = null,
            int? topLevelParentHomeLocationId = null)
            : base(info)
        {
            mDeviceLocationId = deviceLocationId;

            mIssueBehaviorGetter = new IssueBehaviorGetter(info);
            // The optional top-level parent arguments go only to the parent getter, which exposes
            // any resulting update as TopLevelParentUpdate.
            mParentGetter = new ParentGetter(info, topLevelParentId, topLevelParentHomeLocationId, topLevelParentExistingChildren);
            mQuantityGetter = new QuantityGetter(info);
            mPartNumberGetter = new PartNumberGetter(info);
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return GetImporterSpecificRequiredPermissions_Static();
        }

        /// <summary>
        /// A static variant, so callers can learn the full permission set, as expanded by
        /// PermissionHelpers, without creating an importer.
        /// </summary>
        public static List<Permissions> GetAllImporterSpecificRequiredPermissions()
        {
            return PermissionHelpers.GetMultiObjectEditPermissions(GetImporterSpecificRequiredPermissions_Static());
        }

        private static List<Permissions> GetImporterSpecificRequiredPermissions_Static()
        {
            return new List<Permissions>
            {
                Permissions.Add_Tools,
                Permissions.Modify_Tools
            };
        }
        
        protected override int? GetPermissionLocationId()
        {
            return mDeviceLocationId;
        }

        /// <summary>
        /// The connection is disposed when the using block ends. Getters built here must therefore
        /// read what they need inside their constructors, and specialDatabaseAction runs last on
        /// the same open connection.
        /// </summary>
        protected void PreLaunchProcessing(bool suppressPrompts, Action<System.Data.Common.DbConnection> specialDatabaseAction = null)
        {
            using (System.Data.Common.DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                WcfDevice thisDevice = new WcfDeviceGetter(dbConnection).GetForCurrentDevice();
                mLocalLocationId = thisDevice?.InventoryLocationId;
                mToolLocationGetter = new ToolLocationGetter(mInfo, dbConnection, mDeviceLocationId, suppressPrompts);
                mUnitsGetter = new UnitsGetter(mInfo, dbConnection, suppressPrompts);
                specialDatabaseAction?.Invoke(dbConnection);
            }
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            string[] userDefinedFieldTitles = null;
            // The lambda assigns the captured local while the connection is still open, so the
            // titles are available after PreLaunchProcessing returns.
            PreLaunchProcessing(suppressPrompts: false, dbConnection => 
            {
                // Preload the system preferences to get all needed user-defined field names
                userDefinedFieldTitles = new Database.Update.ServiceParametersDb(dbConnection).GetUserDefinedFieldTitles();
            });

            List<NameId> userDefinedFields = new List<NameId>();

            // Requires the titles array to hold at least two entries. A user-defined field is
            // offered only when its title is non-empty, and that title becomes its display name;
            // titles {"Shelf", ""} add UserDefinedField01 only.
            if (!string.IsNullOrEmpty(userDefinedFieldTitles[0]))
            {
                userDefinedFields.Add(new NameId((int)ToolImportMappableFields.UserDefinedField01, userDefinedFieldTitles[0]));
            }

            if (!string.IsNullOrEmpty(userDefinedFieldTitles[1]))
            {
                userDefinedFields.Add(new NameId((int)ToolImportMappableFields.UserDefinedField02, userDefinedFieldTitles[1]));
            }

            return new List<NameId>
            {
                new NameId((int)ToolImportMappableFields.PartNumber, EnumStrings.FieldTypes_PartNumber),
                new NameId((int)ToolImportMappableFields.Description, EnumStrings.FieldTypes_Description),
                new NameId((int)ToolImportMappableFields.Quantity, EnumStrings.FieldTypes_Quantity),
                new NameId((int)ToolImportMappableFields.SerialNumber, EnumStrings.FieldTypes_SerialNumber),
                new NameId((int)ToolImportMappableFields.Tag, EnumStrings.FieldTypes_Tag),
                new NameId((int)ToolImportMappableFields.CustomerID, EnumStrings.FieldTypes_CustomerId),
                new NameId((int)ToolImportMappableFields.Location, GUIStrings.Location),
                new NameId((int)ToolImportMappableFields.IssueBehavior, EnumStrings.FieldTypes_IssueBehavior),
                new NameId((int)ToolImportMappableFields.ParentReference, GUIStrings.Parent),
                new NameId((int)ToolImportMappableFields.ParentKey, $"{GUIStrings.Parent} ({GUIStrings.Key})"),
                new NameId((int)ToolImportMappableFields.Units, GUIStrings.Units),
                new NameId((int)ToolImportMappableFields.Compartment, GUIStrings.Compartment),
            }.Union(userDefinedFields);
        }

        /// <summary>
        /// Blocks big imports from a device whose inventory location differs from the target
        /// location. With 101 rows the message is shown and startImport is never called; with 100
        /// rows or fewer, or at the local location, the base class decides.
        /// </summary>
        protected override void LargeImportWarning(int nRows, Action startImport)
        {
            if (mLocalLocationId != mDeviceLocationId && nRows > 100)
            { 
                (new MessageOverlayVM(GUIStrings.ImportFileTooLargeForRemote, mInfo)).Launch();
            }
            else
            {
                base.LargeImportWarning(nRows, startImport);
            }
        }

        protected override void ExecuteImport(System.Data.DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // Reset fields that depend on each file import
            mToolLocationGetter.Restart(mappedColumns);
            // Every getter is restarted before any row is read, so column indices and per-import
            // choices from a previous file do not carry over.
            mIssueBehaviorGetter.Restart(mappedColumns);
            mParentGetter.Restart(mappedColumns);
            mQuantityGetter.Restart(mappedColumns);
            mUnitsGetter.Restart(mappedColumns);
            mPartNumberGetter.Restart(mappedColumns);

            // Add each row of file to a queue for processing
            // Add each row of file
            Queue<DataRow> rows = new Queue<DataRow>();
            // Rows before startingRow, such as a header row, are never queued; an empty table or a
            // startingRow past the end leaves the queue empty.
            for (int i = startingRow; i < table.Rows.Count; ++i)
            {
                rows.Enqueue(table.Rows[i]);
            }


            // Adding the top-level parent item, if has one chosen/new
            List<WcfToolChangeUpdate> toolUpdates = new List<WcfToolChangeUpdate>();
            // Placing the top-level parent first keeps it ahead of every row-built update in the
            // list sent to the updater.
            if (mParentGetter.TopLevelParentUpdate != null)
            {
                toolUpdates.Add(mParentGetter.TopLevelParentUpdate);
            }

            // The queue itself is handed to UpdateParentList, so the loop ends only once the queue
            // is empty, whatever that call does to it.
            while (rows.Count > 0)
            {
                DataRow row = rows.Dequeue();
                try
                {
                    // Obtain the parent of the tool
                    var (errorMessage, parentUpdate) = mParentGetter.GetParentUpdate(row);

                    // If there was an enum error, skip this row, otherwise block without prompting if no enum but not required
                    if (errorMessage != null && parentUpdate == null)
                    {
                        // An error message with no parent update drops the row without producing
                        // any update; no error and no parent means the row becomes a top-level
                        // tool.
                        continue;
                    }

                    // Get the rest of the information about the tool to be updated.
                    List<WcfToolChangeUpdate> childUpdates = CreateToolChangeUpdates(row, mappedColumns, parentUpdate);

                    // Add the childUpdates to their parent object, if any, else itself returned
                    childUpdates.ForEach(update =>
                    {
                        // Each instance is either added to the main list or nested under its
                        // parent, and is then offered to the parent getter as a possible parent
                        // for later rows.
                        AddToolUpdateToUpdateList(row, update, parentUpdate, toolUpdates);

                        // If this can be the parent of another tool, add update to parent queue
                        mParentGetter.UpdateParentList(rows, row, update);
                    });
                }
                catch (ToolControlException tce)
                {
                    // IndexOf is zero-based over the whole table, header rows included, so the row
                    // at index 5 is reported as row 6, matching spreadsheet numbering when the
                    // header is row 1.
                    tce.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    // Any other failure is logged in full and rethrown as a generic outer error
                    // whose details carry only the row number.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.Error, ConditionLocations.ToolImporterOuterError, $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})"));
                }
            }

            // Error out if unresolved rows still remain after executing the update list
            mParentGetter.CheckForOrphans();

            // Handle adding or updating kit templates of a parent/child tool hierarchy
            HandleKitTemplateUpdates(toolUpdates);

            // Execute updates
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, toolUpdates, mDeviceLocationId, mLocalLocationId);

            Log.Write("ExecuteImport (Tool) complete");

            string message = GUIStrings.Success;
            // If any tools with tags have been imported by this device, may need to alert to print tags
            bool masterTagsImported = toolUpdates.Any(t => t.ToolChange?.Tag != null);
            // Tag printing is suggested only if at least one update has a non-null tag; nested
            // children are not inspected, only the top-level list.
            if (masterTagsImported)
            {
                LocationTypes? deviceLocationType;
                using (System.Data.Common.DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    // Opens a fresh connection because the one from PreLaunchProcessing is already
                    // disposed. An unknown location yields a null type, which takes the default
                    // branch.
                    deviceLocationType = new WcfLocationGetter(dbConnection).GetByPrimaryKey(mDeviceLocationId)?.LocationType;
                }
                switch (deviceLocationType)
                {
                    case LocationTypes.LockerHub:
                        // No message about printing tags for locker hubs, this appears on the locker hub loc tree node import only
                        break;
                    default:
                        message = $"{GUIStrings.Success}: {GUIStrings.PostImportTagPrintMessage}";
                        break;
                }
            }
            // Routed through a virtual method so a silent subclass can log the message instead of
            // showing an overlay.
            ShowGenericUserMessage(message);
        }

        /// <summary>
        /// Useful for an override to suppress otherwise blocking prompts
        /// </summary>
        protected virtual void ShowGenericUserMessage(string messageText)
        {
            new MessageOverlayVM(messageText, mInfo).Launch();
        }

        /// <summary>
        /// Handles adding or updating kit templates of a parent/child tool hierarchy
        /// </summary>
        protected virtual void HandleKitTemplateUpdates(List<WcfToolChangeUpdate> toolUpdates)
        {
            // Passes the top-level parent's id, or null when no top-level parent was set up, and
            // allows prompts.
            new KitTemplateUpdateHandler(mInfo, toolUpdates, mParentGetter.TopLevelParentUpdate?.Id, suppressUserPrompts: false).Start();
        }

        // Creates tool updates based on mapped columns, default values, and location getters
        private List<WcfToolChangeUpdate> CreateToolChangeUpdates(DataRow row, NameId[] mappedColumns, WcfToolChangeUpdate parentUpdate)
        {
            // Issue behavior and tag are read first because the quantity getter needs both.
            IssueBehavior issueBehavior = mIssueBehaviorGetter.GetIssueBehaviorField(row);
            string partNumber = mPartNumberGetter.GetPartNumber(row);

            // The part number is passed as the fallback, so a tool with no mapped description can
            // be described by its part number.
            string description = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.Description, defaultValue: partNumber);
            string customerID = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.CustomerID);
            string serialNumber = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.SerialNumber);
            string tag = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.Tag);
            string udf01 = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.UserDefinedField01);
            string udf02 = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.UserDefinedField02);

            // Compartment text must parse as an integer, and only a tool without a parent may set
            // one. "3" on a parentless row gives 3, "3" on a child row fails with the inheritance
            // error, "A3" fails as not numeric, and no text leaves it null.
            int? compartment = null;
            string compartmentStr = GetOptionalStringField(row, mappedColumns, ToolImportMappableFields.Compartment);
            if (compartmentStr != null)
            {
                if (int.TryParse(compartmentStr, out int parsedVal))
                {
                    if (parentUpdate != null)
                    {
                        throw new ToolControlValidationException(ConditionLocations.ToolImporterHardValidation, new List<ValidationError>
                        {
                            new ValidationError(-1, ValidationErrorTypes.UserIDNotRequired, FieldTypes.Tag, compartmentStr, "Child tool cannot define its own compartment. It must be inherited from the parent")
                        });
                    }
                    compartment = parsedVal;
                }
                else
                {
                    throw new ToolControlValidationException(ConditionLocations.ToolImporterHardValidation, new List<ValidationError>
                    {
                        new ValidationError(-1, ValidationErrorTypes.EntryNotNumeric, FieldTypes.Tag, compartmentStr)
                    });
                }
            }

            // Get the quantity of the tool.  Will be an array of size of the quantity of the tool.
            var (toolCount, toolInstanceQty) = mQuantityGetter.GetQuantity(row, issueBehavior, tag);

            // The units lookup may prompt to create a missing unit unless prompts were suppressed.
            int? unitsId = mUnitsGetter.GetUnitsId(row);

            int? parentHomeLocationId = mParentGetter.GetParentHomeLocationId(parentUpdate);
            // A home location inherited from the parent wins; the row's own location is read only
            // when the parent getter returns null.
            int homeLocationID = parentHomeLocationId ?? mToolLocationGetter.GetHomeLocationId(row);

            // Create the tool updates
            List<WcfToolChangeUpdate> toolUpdates = Enumerable.Range(0, toolCount)
                .Select(_ =>
                    new WcfToolChangeUpdate(
                        id: -1,
                        tool:
                            new WcfTool(
                                id: -1,
                                deactivated: false,
                                masterToolId: -1,
                                defaultToolId: -1,
                                homeLocationId: homeLocationID,
                                deviceLocationId: mDeviceLocationId,
                                pocketId: null,
                                parentToolId: null,
                                customerId: customerID,
                                serialNumber: serialNumber,
                                user01: udf01,
                                user02: udf02,
                                quantity: toolInstanceQty,
                                quantityThreshold: null,
                                colorTag: null,
                                tag: tag),
                        issuedTool: null,
                        toolStatuses: null,
                        toolMaintenances: null,
                        newToolMasterInfo: new WcfNewToolMasterInfo(
                            id: -1,
                            partNumber: partNumber,
                            description: description,
                            homeDepartmentId: -1,
                            issueBehavior: issueBehavior,
                            unitsId: unitsId),
                        extraEventLogs: null,
                        newCompartmentId: compartment))
                .ToList();

            return toolUpdates;
        }

        /// <summary>
        /// Possibly updates parentUpdate about its child and adds the parentUpdate or toolChange to toolUpdates, if needed
        /// </summary>
        private void AddToolUpdateToUpdateList(DataRow row, WcfToolChangeUpdate update, WcfToolChangeUpdate parentUpdate, List<WcfToolChangeUpdate> toolUpdates)
        {
            // Without a parent, the update joins the main list. Otherwise a new array is built
            // with this child first, followed by the existing KitTools, so children added as A
            // then B end up ordered [B, A]. The child's location id is resolved against the
            // parent's home location, falling back to the child's own home location.
            if (parentUpdate == null)
            {
                toolUpdates.Add(update);
            }
            else
            {
                // Add to WCFToolUpdate.KitTools-Build list in correct order
                parentUpdate.KitTools = new List<WcfToolsParentChild>
                {
                    new WcfToolsParentChild(
                        parentUpdate.Id,
                        null,
                        mToolLocationGetter.GetLocationGenericId(row, parentHomeLocationId: mParentGetter.GetParentHomeLocationId(parentUpdate) ?? update.ToolChange.HomeLocationID),
                        update)
                }.Concat(parentUpdate.KitTools ?? new WcfToolsParentChild[] { }).ToArray();

                // Alter parent's issue behavior or else it cannot be properly returned with a non-Default issue bahavior
                if (parentUpdate.NewToolMasterInfo != null) // Any updates that add a new tool will have this, parents just created won't, but those don't go through here as they have no col headers or data to look up issue behaviors, etc.
                {
                    // A parent that gains children is forced to Kit issue behavior, overriding
                    // whatever its own row gave.
                    parentUpdate.NewToolMasterInfo.IssueBehavior = IssueBehavior.Kit;
                }
            }
        }

        /// <summary>
        /// Casts the field enum to the integer id used in the NameId mappings before calling the
        /// base lookup.
        /// </summary>
        private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, ToolImportMappableFields field, string defaultValue = null)
        {
            return base.GetOptionalStringField(row, mappedColumns, (int)field, defaultValue);
        }
    }
}
