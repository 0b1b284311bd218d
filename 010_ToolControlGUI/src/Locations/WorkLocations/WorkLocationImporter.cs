/*
 * Imports work locations from a DataTable, one row per location, through the shared
 * AbstractImporter flow. The importer offers its mappable columns. ExecuteImport then finds the
 * index of each mapped column and walks the rows from startingRow on a single open database
 * connection. Each row either loads an existing work location by its positive ID or builds a new
 * one, compares the row's values against it, and keeps the update only if something changed and
 * WcfLocationUpdateValidator accepts it. The collected updates go to MassLocationUpdaterVM in one
 * batch, and only after every row has been processed.
 */
using Common;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationImporter : AbstractImporter
    {
        /// <summary>
        /// Ids for the importable columns; the int value of each member is the NameId id offered
        /// for mapping and the value later passed to FindMappedColumn.
        /// </summary>
        private enum WorkLocationImportMappableFields
        {
            ObjectId,
            Name,
            ParentLocationId,
            CustomerId,
            Notes,
            Deactivate,
        }

        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.Import_tWorkLocation_SelectHeaderRowCommand;
        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.Import_tWorkLocation_UpdateHeaderChoicesCommand;
        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.Import_tWorkLocation_ExecuteCommand;

        public override string DisplayName { get; } = LocalizedText.GUIStrings.WorkLocation;

        public WorkLocationImporter(IDisplayManagerInfo info) : base(info) { }

        /// <summary>
        /// Permissions are checked against the root location rather than against any single work
        /// location.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }

        /// <summary>
        /// Importer-specific permissions: the import both sets location names and updates other
        /// location fields.
        /// </summary>
        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions>
            {
                Permissions.WorkLocationNameSet,
                Permissions.WorkLocationUpdate
            };
        }

        /// <summary>
        /// Offers the six columns a user can map; each id is the enum value cast to int, so
        /// ExecuteImport can find the column again by the same value.
        /// </summary>
        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId((int)WorkLocationImportMappableFields.ObjectId, LocalizedText.GUIStrings.IdentificationAbbreviation),
                new NameId((int)WorkLocationImportMappableFields.Name, LocalizedText.GUIStrings.Name),
                new NameId((int)WorkLocationImportMappableFields.CustomerId, LocalizedText.GUIStrings.CustomerId),
                new NameId((int)WorkLocationImportMappableFields.Notes, LocalizedText.GUIStrings.Notes),
                new NameId((int)WorkLocationImportMappableFields.ParentLocationId, LocalizedEnums.EnumStrings.ReportHeadersEnum_ParentLocationId),
                new NameId((int)WorkLocationImportMappableFields.Deactivate, LocalizedText.GUIStrings.Deactivate),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // FindMappedColumn yields a negative index for an unmapped field, as the later >= 0
            // checks rely on; without an ID column no row could be matched to an existing
            // location, so the import is refused before any row is read.
            if (0 > FindMappedColumn((int)WorkLocationImportMappableFields.ObjectId, mappedColumns))
                throw new ToolControlException(new ConditionInfo(ConditionCodes.RequiredParametersMissingType, ImportExecuteLocation, "Object ID column must be included"));

            // Rows before startingRow are left out, so only data rows are processed.
            var rows = new List<DataRow>();
            for (int i = startingRow; i < table.Rows.Count; i++)
            {
                rows.Add(table.Rows[i]);
            }

            int idIndex = FindMappedColumn((int)WorkLocationImportMappableFields.ObjectId, mappedColumns);
            int nameIndex = FindMappedColumn((int)WorkLocationImportMappableFields.Name, mappedColumns);
            int customerIndex = FindMappedColumn((int)WorkLocationImportMappableFields.CustomerId, mappedColumns);
            int notesIndex = FindMappedColumn((int)WorkLocationImportMappableFields.Notes, mappedColumns);
            int parentIndex = FindMappedColumn((int)WorkLocationImportMappableFields.ParentLocationId, mappedColumns);
            int deactivateIndex = FindMappedColumn((int)WorkLocationImportMappableFields.Deactivate, mappedColumns);

            var workLocationUpdates = new List<WcfLocationUpdate>();
            // One connection serves every existing-location lookup and every validation for all
            // rows, and it is disposed before the mass update starts.
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var getter = new WcfLocationUpdateGetter(connection);

                foreach (DataRow row in rows)
                {
                    try
                    {
                        WcfLocationUpdate workLocation = null;
                        bool hasUpdates = false;

                        // ID and Name must be present in every row; these helpers are where a
                        // missing value is rejected.
                        int objectId = GetRequiredIntField(row, idIndex, FieldTypes.LocationId, ImportExecuteLocation);
                        string name = GetRequiredStringField(row, nameIndex, FieldTypes.LocationName, ImportExecuteLocation);

                        // Parent parsing: blank keeps parentId null, "12" gives 12, "0" or "-3"
                        // also leave it null because only positive ids count, and "abc" fails the
                        // row with a validation error.
                        int? parentId = null;
                        if (parentIndex >= 0)
                        {
                            var value = GetOptionalStringField(row, parentIndex, null);
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                if (int.TryParse(value, out int num))
                                {
                                    if (num > 0)
                                        parentId = num;
                                }
                                else
                                {
                                    throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                                    {
                                        new ValidationError(objectId, ValidationErrorTypes.DatabaseValue, FieldTypes.ParentLocationId, value, "Parent Location ID must be blank or a valid integer")
                                    });
                                }
                            }
                        }

                        // A positive ID must name an existing work location; an ID of 0 or below
                        // means the row creates a new location.
                        if (objectId > 0)
                        {
                            var match = getter.GetByPrimaryKey(objectId);

                            if (match != null)
                            {
                                if (match.Location.LocationType != LocationTypes.WorkLocation)
                                    throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                                    {
                                        new ValidationError(objectId, ValidationErrorTypes.UserEntered, FieldTypes.LocationType, match.Location.LocationType.ToString(),"Import supports Work Locations only")
                                    });

                                // Copies the loaded location and parent into a fresh update object
                                // whose fields are then overwritten from the row.
                                workLocation = new WcfLocationUpdate()
                                {
                                    Location = match.Location,
                                    ParentId = match.ParentId
                                };
                            }
                            else
                            {
                                throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                                {
                                    new ValidationError(objectId, ValidationErrorTypes.Unknown, FieldTypes.LocationId, objectId.ToString())
                                });
                            }
                        }

                        // New locations get Id -1 and fall back to the root location as parent
                        // when no positive parent was given.
                        if (workLocation == null)
                        {
                            workLocation = new WcfLocationUpdate()
                            {
                                Location = new WcfLocation(LocationTypes.WorkLocation)
                                {
                                    Id = -1,
                                },
                                ParentId = parentId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID
                            };
                        }
                        else if (workLocation.ParentId != parentId)
                        {
                            // For an existing location, ParentId stays non-null only when the row
                            // names a different positive parent; a blank parent column, or the
                            // same parent, sets it to null, which below counts as no parent
                            // change.
                            if (parentId != null)
                            {
                                workLocation.ParentId = parentId;
                            }
                            else
                            {
                                workLocation.ParentId = null;
                            }
                        }
                        else
                        {
                            workLocation.ParentId = null;
                        }

                        // hasUpdates starts from the parent: a non-null ParentId (always the case
                        // for a new location) marks the row as a change, and the field checks
                        // below can only turn the flag on.
                        hasUpdates = workLocation.ParentId != null;

                        // Name is always compared, while CustomerId and Notes are only touched
                        // when their columns are mapped, so unmapped columns never clear existing
                        // values.
                        if (workLocation.Location.Name != name)
                        {
                            workLocation.Location.Name = name;
                            hasUpdates = true;
                        }
                        if (customerIndex >= 0)
                        {
                            string customerId = GetOptionalStringField(row, customerIndex, null);
                            if (workLocation.Location.CustomerId != customerId)
                            {
                                workLocation.Location.CustomerId = customerId;
                                hasUpdates = true;
                            }
                        }
                        if (notesIndex >= 0)
                        {
                            string notes = GetOptionalStringField(row, notesIndex, null);
                            if (workLocation.Location.Notes != notes)
                            {
                                workLocation.Location.Notes = notes;
                                hasUpdates = true;
                            }
                        }

                        // Without a Deactivate column every row reads as active, which would
                        // reactivate an already deactivated location, so such rows are rejected.
                        if (deactivateIndex < 0 && workLocation.Location.Deactivated)
                        {
                            throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                            {
                                new ValidationError(objectId, ValidationErrorTypes.UserEntered, FieldTypes.DateString, "TRUE", "Cannot update/reactivate a deactivated location without a Deactivate column")
                            });
                        }
                        // Only the text "true", in any letter case, deactivates; blank, missing or
                        // any other text means active.
                        var deactivate = (GetOptionalStringField(row, mappedColumns, (int)WorkLocationImportMappableFields.Deactivate, null))?.ToLowerInvariant() == "true";
                        if (workLocation.Location.Deactivated != deactivate)
                        {
                            workLocation.Location.Deactivated = deactivate;
                            hasUpdates = true;
                        }
                        // Rows that change nothing are skipped without validation and are not
                        // sent.
                        if (!hasUpdates)
                            continue;

                        // Validation runs per row on the shared connection, before the update
                        // joins the batch.
                        var errors = Database.Validators.WcfLocationUpdateValidator.Validate(workLocation, connection);
                        if (errors.Any())
                            throw new ToolControlValidationException(ImportExecuteLocation, errors);

                        workLocationUpdates.Add(workLocation);
                    }
                    catch (ToolControlException e)
                    {
                        // Appends the one-based index of the row within the whole table, counting
                        // rows above startingRow too, then rethrows, so the import stops at this
                        // row before any update is sent.
                        e.Condition.Details += $"({LocalizedText.GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                        throw;
                    }
                }
            }

            // Launch is called before Execute; the updater gets every collected update at once,
            // and the list is empty when no row changed anything.
            var massUpdater = new MassLocationUpdaterVM(workLocationUpdates, mInfo);
            massUpdater.Launch();
            massUpdater.Execute();
        }
    }
}
