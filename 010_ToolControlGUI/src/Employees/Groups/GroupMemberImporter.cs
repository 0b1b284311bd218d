/*
 * Imports group memberships from a table whose columns are mapped to a group ID and an employee
 * ID, then sends one update per distinct group to the service. ExecuteImport first checks that
 * both columns are mapped, reads every row from startingRow onward, loads each group from the
 * database once, and collects (group, employee) pairs, where a blank employee ID means the group
 * should have no members. The pairs are grouped per group and the updates sent only after every
 * row has parsed, so a bad row stops the import before anything is sent. Permission checks run at
 * the home location given to the constructor, or at the root location when none is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupMemberImporter : AbstractImporter
    {
        
        /// <summary>
        /// Field identifiers offered for column mapping. Their int values are the ids in the NameId
        /// list from PreLaunchProcessingAndProvideFields, and FindMappedColumn matches them back to
        /// columns.
        /// </summary>
        private enum GroupMemberImportMappableFields
        {
            GroupId,
            EmployeeId
        }

        private readonly int mHomeLocationId;
        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.GrpMemImportVM_Q116;
        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.GrpMemImportVM_Q117;
        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.GrpMemImportVM_Q118;
        public override string DisplayName { get; } = GUIStrings.Group + ": " + GUIStrings.Memberships;

        public GroupMemberImporter(IDisplayManagerInfo info, int? homeLocationId = null) : base(info)
        {

            // Falls back to the root location so that the permission check always has a location
            // id when the caller passes none.
            mHomeLocationId = homeLocationId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }

        protected override int? GetPermissionLocationId()
        {
            return mHomeLocationId;
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            // EditGroupMembers is listed as required here and is checked at the location returned
            // by GetPermissionLocationId.
            return new List<Permissions>(){Permissions.EditGroupMembers};
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>()
            {
                new NameId((int)GroupMemberImportMappableFields.GroupId, LocalizedEnums.EnumStrings.ReportHeadersEnum_GroupID),
                new NameId((int)GroupMemberImportMappableFields.EmployeeId, LocalizedEnums.EnumStrings.ReportHeadersEnum_EmployeeID),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // A negative index means the field was not mapped to any column. Both columns are
            // required, even though individual employee cells may be blank.
            int groupIdColumnIndex = FindMappedColumn((int) GroupMemberImportMappableFields.GroupId, mappedColumns);
            if (0 > groupIdColumnIndex)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.RequiredValueMissing,
                    ImportExecuteLocation,
                    "Group ID column must be included"));
            }

            int employeeIdColIndex =
                FindMappedColumn((int) GroupMemberImportMappableFields.EmployeeId, mappedColumns);
            if (0 > employeeIdColIndex)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.RequiredValueMissing,
                    ImportExecuteLocation,
                    "Employee ID column must be included"));
            }

            var tableRows = new List<DataRow>();

            // Rows before startingRow are skipped. With 10 rows and startingRow 1, rows 1 through
            // 9 are read.
            for (int i = startingRow; i < table.Rows.Count; i++)
            {
                tableRows.Add(table.Rows[i]);
            }

            var memberships = new List<(int groupId, int? employeeId)>();
            List<WcfGroupUpdate> groups = new List<WcfGroupUpdate>();

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var getter = new WcfGroupGetter(dbConnection);
                
                foreach (var row in tableRows)
                {

                    try
                    {
                        int grpId = this.GetRequiredIntField(row, groupIdColumnIndex, FieldTypes.GroupID,
                            ImportExecuteLocation);

                        // Each group is fetched from the database only on its first appearance, so
                        // ten rows for group 5 cause one lookup and one WcfGroupUpdate.
                        if (!groups.Any(update => update.Group.Id == grpId))
                        {
                            var group = getter.GetByPrimaryKey(grpId);

                            if (group == null)
                            {
                                throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                                {
                                    new ValidationError(grpId, ValidationErrorTypes.NotFound,
                                        FieldTypes.GroupID,
                                        grpId.ToString(),
                                        $"Group ID ({grpId}) not found"),
                                });
                            }

                            groups.Add(new WcfGroupUpdate()
                            {
                                Group = group,
                            });

                        }

                        // A blank employee cell is recorded as a null member rather than skipped.
                        // Later, a null member means the group's member list should be cleared.
                        string empIdStr = GetOptionalStringField(row, mappedColumns,
                            GroupMemberImportMappableFields.EmployeeId);
                        if (string.IsNullOrWhiteSpace(empIdStr))
                        {
                            memberships.Add((grpId, null));
                            continue;
                        }

                        if (Int32.TryParse(empIdStr, out int parsedEmployeeId))
                        {
                            memberships.Add((grpId, parsedEmployeeId));
                        }
                        else
                        {
                            throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                            {
                                new ValidationError(grpId, ValidationErrorTypes.CouldNotConvert,
                                    FieldTypes.EmployeeId,
                                    empIdStr,
                                    $"Employee ID ({empIdStr}) is not an integer"),
                            });
                        }
                    }
                    catch (ToolControlException tce)
                    {
                        // Appends the 1-based index of the row within the whole table, including
                        // rows before startingRow, so the second data row after one header row
                        // reports Row: 3. The exception is then rethrown and the import stops.
                        tce.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                        throw;
                    }
                }
            }

            // Groups the collected pairs by group ID, so each group can look up every employee
            // entry from its rows.
            var userMemberships = memberships.ToLookup(geu => geu.groupId, geu => geu.employeeId);
            foreach (var group in groups)
            {
                var employeeIds = userMemberships[group.Group.Id];
                // Each group's rows must be either all non-blank or all blank. Rows (5,10), (5,10)
                // and (5,12) give members [10, 12]; a single row (7, blank) gives an empty list;
                // rows (8, blank) and (8, 3) throw.
                if (employeeIds.Count(eId => eId == null) == 0)
                {
                    // The member list comes only from the file, because current members are not
                    // read here, and Distinct drops repeated employee IDs. Employee IDs are not
                    // checked against the database in this method.
                    group.Employees = employeeIds.Select(eId => eId.Value).Distinct().ToList();
                }
                else if (employeeIds.Count(eId => eId != null) > 0)
                {
                    throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                    {
                        new ValidationError(group.Group.Id, ValidationErrorTypes.FieldCannotBeBlank,
                            FieldTypes.EmployeeId,
                            string.Empty,
                            $"Group ID {group.Group.Id}: Cannot have empty employee ID with non-empty employee ID"),
                    });
                }
                else
                {
                    group.Employees = new List<int>(0);
                }
            }

            // All groups go to the service in one GroupGuiUpdates call, and only after every row
            // and every group has passed the checks above.
            var wcfUpdates = new GroupGuiUpdates(groups);
            wcfUpdates.SendUpdateToService(mInfo);
        }

        /// <summary>
        /// Casts the enum to the int field id that the base-class overload expects.
        /// </summary>
        private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, GroupMemberImportMappableFields field, string defaultValue = null)
        {
            return base.GetOptionalStringField(row, mappedColumns, (int) field, defaultValue);
        }
    }
}
