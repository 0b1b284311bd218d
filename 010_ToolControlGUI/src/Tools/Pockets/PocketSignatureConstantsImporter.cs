/*
 * Imports master tool tolerances and pocket signature constants from a table whose columns the
 * user maps to three fields. Each row from startingRow on is matched by part number to a durable
 * default tool, whose master tool ID keys the update. Rows with unknown part numbers are skipped
 * and collected. Rows that are found build one combined update, holding a tolerance part, a
 * constants part or both. All updates are sent in a single service call after the database
 * connection is closed. Any row error stops the import before anything is sent.
 */
using Common;
using Database;
using Database.Getters;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    internal class PocketSignatureConstantsImporter : AbstractImporter
    {
        public PocketSignatureConstantsImporter(IDisplayManagerInfo info) : base(info) { }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.SelectHeaderRowCommand_PocketSigConstsImporter;

        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.HeaderChoiceChange_PocketSigConstsImporter;

        public override ConditionLocations ImportExecuteLocation => ConditionLocations.ImportExecute_PocketSigConstsImporter;

        public override string DisplayName => GUIStrings.MasterTool + " (" + GUIStrings.Update + ")";

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions>()
            {
                Permissions.Importer_UpdateMasterToolSigConsts,
            };
        }

        /// <summary>
        /// Permission is checked at the root location, not at a specific device location.
        /// </summary>
        protected override int? GetPermissionLocationId() => EventLog.ROOT_LOCATION_ID;

        /// <summary>
        /// The enum values cast to int are the field IDs that ExecuteImport later passes to
        /// FindMappedColumn, so both methods stay in step through the enum.
        /// </summary>
        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>()
            {
                new NameId((int)PocketSignatureConstantsImportMappableFields.DefaultPartNumber, "Default Part Number"),
                new NameId((int)PocketSignatureConstantsImportMappableFields.PocketSignatureConstants, "Constants"),
                new NameId((int)PocketSignatureConstantsImportMappableFields.Tolerance, "Default Tolerance"),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            var data = new List<DataRow>();

            // Rows before startingRow, such as header rows, are left out of both the import and
            // the count shown at the end.
            for (var i = startingRow; i < table.Rows.Count; i++)
            {
                data.Add(table.Rows[i]);
            }

            var defaultPartNumberField = FindMappedColumn((int)PocketSignatureConstantsImportMappableFields.DefaultPartNumber, mappedColumns);
            var constantsField = FindMappedColumn((int)PocketSignatureConstantsImportMappableFields.PocketSignatureConstants, mappedColumns);
            var toleranceField = FindMappedColumn((int)PocketSignatureConstantsImportMappableFields.Tolerance, mappedColumns);

            var missingPartNumbers = new List<string>();
            var updates = new List<WcfMasterToolUpdate>();

            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                var defaultToolGetter = new WcfDefaultToolGetter(conn);
                var masterToolGetter = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache);

                foreach (var dataRow in data)
                {
                    try
                    {
                        // The part number is the only required field; the error raised when it is
                        // missing is given a row number by the catch below.
                        var defaultPartNumber = GetRequiredStringField(dataRow, defaultPartNumberField, FieldTypes.Text, ConditionLocations.ImportExecute_PocketSigConstsImporter_DefaultPartNumber);
                        var constants = GetOptionalStringField(dataRow, constantsField);
                        var toleranceString = GetOptionalStringField(dataRow, toleranceField);

                        // Only tools with durable issue behavior are matched, so a part number
                        // that exists only with another behavior counts as missing.
                        var defaultToolForPartNumber = defaultToolGetter.GetByPartNumberAndIssueBehavior(defaultPartNumber, IssueBehavior.Durable);
                        if (defaultToolForPartNumber == null)
                        {
                            missingPartNumbers.Add(defaultPartNumber);
                            // The row is skipped without raising an error, so one unknown part
                            // number does not stop the rest of the import.
                            continue;
                        }

                        var masterToolId = defaultToolForPartNumber.MasterIdDefault;

                        WcfMasterTool masterToolUpdate = null;
                        // Tolerance changes only when the text parses as an int: "3" sets 3, while
                        // "", null, "1.5" or "abc" leave MasterTool null. In that case the master
                        // tool is not fetched at all.
                        if (int.TryParse(toleranceString, out int toleranceParsed))
                        {
                            masterToolUpdate = masterToolGetter.GetByPrimaryKey(masterToolId);
                            masterToolUpdate.DefaultTolerance = toleranceParsed;
                        }

                        WcfMasterToolData masterToolDataUpdate = null;
                        // The constants part depends on whether the column was mapped, not on the
                        // cell value, so a mapped but blank cell still sends whatever
                        // GetOptionalStringField returned.
                        if (constantsField > 0)
                        {
                            masterToolDataUpdate = new WcfMasterToolData()
                            {
                                MasterToolId = masterToolId,
                                SignatureConstants = constants
                            };
                        }

                        // An update is added even when both parts are null, for example when
                        // tolerance fails to parse and constants are not mapped.
                        updates.Add(new WcfMasterToolUpdate(masterToolId)
                        {
                            MasterTool = masterToolUpdate,
                            MasterToolData = masterToolDataUpdate
                        });
                    }
                    catch (ToolControlException e)
                    {
                        // Adds the 1-based position in the whole table, not in the imported range:
                        // the row at table index 4 is reported as row 5. It then rethrows, so
                        // nothing collected so far is sent.
                        e.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(dataRow) + 1})";
                        throw;
                    }
                }

                // Written on every import, even when the list is empty.
                Log.Write(Log.Type.Information, "Part Numbers not in system and ignored: " + string.Join(", ", missingPartNumbers));
            }

            // Runs outside the using block, after the connection is closed, and is called even if
            // every row was skipped.
            new MasterToolGuiUpdater(updates, null, mInfo.UserDefinedFieldCache).SendUpdateToService(mInfo);

            if (missingPartNumbers.Count > 0)
            {
                // Shows skipped out of imported rows, for example 2/10 when two of ten rows had
                // unknown part numbers.
                new MessageOverlayVM("Ignoring part numbers not found in system. " + $"({GUIStrings.Count} = {missingPartNumbers.Count}/{data.Count})", mInfo).Launch();
            }

        }

        /// <summary>
        /// Declaration order sets the IDs 0, 1 and 2 used in the field list.
        /// </summary>
        private enum PocketSignatureConstantsImportMappableFields
        {
            DefaultPartNumber,
            PocketSignatureConstants,
            Tolerance,
        }
    }
}
