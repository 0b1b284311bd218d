/*
 * Imports attachment links from a spreadsheet table into the attachment service, one link per data
 * row. The base importer gets the mappable fields from PreLaunchProcessingAndProvideFields and
 * then calls ExecuteImport with the user's column mapping. ExecuteImport first parses and
 * validates every row from startingRow on. It then submits each parsed attachment through the
 * WcfAttachmentFileInfo Add extension and shows a success overlay. Because parsing finishes before
 * submission starts, a bad cell in any row stops the import before any Add call is made. Errors
 * from either phase are rethrown as ToolControlException with the 1-based row number added to
 * their details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    internal class AttachmentImporter : AbstractImporter
    {
        /// <summary>
        /// The object type this importer was built for. It sets the edit permission the importer
        /// requires, and each row's object type is compared against it before the user is asked to
        /// confirm a mismatch.
        /// </summary>
        private readonly WcfAttachmentInfoTransferRequest.ObjectTypes mDefaultObjectType;
        
        public AttachmentImporter(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes defaultObjectType)
            : base(info)
        {
            mDefaultObjectType = defaultObjectType;
        }

        /// <summary>
        /// The integer values are the NameId ids offered for mapping, and FindMappedColumn looks
        /// them up again. The ids, not the member order, tie a column to a field.
        /// </summary>
        public enum AttachmentMappableFields
        {
            ObjectId,
            FileLink,
            ObjectType,
            DisplayName,
            Description,
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.AttachmentImporter_SelectHeaderRow;

        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.AttachmentImporter_HeaderChoiceChange;

        public override ConditionLocations ImportExecuteLocation => ConditionLocations.AttachmentImporter_ImportExecute;

        public override string DisplayName => GUIStrings.Attachments;

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions>() { mDefaultObjectType.GetEditPermission() };
        }

        /// <summary>
        /// Permissions for this importer come from GetImporterSpecificRequiredPermissions, so any
        /// call here throws instead of returning a location id.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            throw new NotSupportedException("Use permission booleans overload instead.");
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>() {
                new NameId((int)AttachmentMappableFields.ObjectId, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_ObjectId),
                new NameId((int)AttachmentMappableFields.ObjectType, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_ObjectType),
                new NameId((int)AttachmentMappableFields.DisplayName, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_Name),
                new NameId((int)AttachmentMappableFields.Description, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_Description),
                new NameId((int)AttachmentMappableFields.FileLink, ToolControlSystem.LocalizedEnums.EnumStrings.FieldTypes_LinkURL)
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            int objectIdColumn = FindMappedColumn((int)AttachmentMappableFields.ObjectId, mappedColumns);
            int objectTypeColumn = FindMappedColumn((int)AttachmentMappableFields.ObjectType, mappedColumns);
            int displayNameColumn = FindMappedColumn((int)AttachmentMappableFields.DisplayName, mappedColumns);
            int descriptionColumn = FindMappedColumn((int)AttachmentMappableFields.Description, mappedColumns);
            int fileUriColumn = FindMappedColumn((int)AttachmentMappableFields.FileLink, mappedColumns);

            // Rows before startingRow, such as a header row, are left out. If startingRow is at or
            // past the row count, the queue stays empty and only the success overlay is shown.
            var workQueue = new Queue<DataRow>();
            for(int i = startingRow; i < table.Rows.Count; i++)
            {
                workQueue.Enqueue(table.Rows[i]);
            }

            // Once the user picks UseSpreadsheetValues this becomes true, and no later row with a
            // different object type prompts again.
            bool skipObjectTypePrompt = false;
            var attachmentInfos = new List<(int objectId, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, WcfAttachmentFileInfo attachmentInfo)>();
            while (workQueue.Count > 0)
            {
                DataRow r = workQueue.Dequeue();
                try
                {
                    // Object id, object type and file link are required and parsed by base helpers
                    // that report against AttachmentImporter_DataParsing. Display name and
                    // description are read with null passed as the default.
                    int objectId = GetRequiredIntField(r, objectIdColumn, FieldTypes.AttachmentObjectId, ConditionLocations.AttachmentImporter_DataParsing);
                    WcfAttachmentInfoTransferRequest.ObjectTypes objectType = GetRequiredEnumField<WcfAttachmentInfoTransferRequest.ObjectTypes>(r, objectTypeColumn, FieldTypes.AttachmentObjectType, ConditionLocations.AttachmentImporter_DataParsing, mDefaultObjectType);
                    string displayName =  GetOptionalStringField(r, displayNameColumn, null);
                    string description = GetOptionalStringField(r, descriptionColumn, null);
                    Uri fileLink = GetRequiredUriField(r, fileUriColumn, FieldTypes.AttachmentFileLink, ConditionLocations.AttachmentImporter_DataParsing);

                    // Example: the importer was built for one object type and the current row
                    // names another. The user is asked, and Cancel throws ProcessCancelled, which
                    // aborts the whole import and is tagged with the row number by the catch
                    // below.
                    if (!skipObjectTypePrompt && objectType != mDefaultObjectType)
                    {
                        bool processCancelled = false;
                        CreatePromptAndWaitForResult(
                            $"{GUIStrings.AttachmentObjectTypeImportConflict} ({mDefaultObjectType})\n{GUIStrings.AreYouSure}",
                            new List<(string, Action)>() {
                                (GUIStrings.UseSpreadsheetValues, () => { skipObjectTypePrompt = true; }),
                                (GUIStrings.Cancel, () => { processCancelled = true; })
                            },
                            ConditionLocations.AttachmentImporter_DataParsing
                        );

                        if (processCancelled)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.AttachmentImporter_DataParsing), null);
                        }
                    }

                    // Parsed rows are only collected here, and nothing is sent to the service
                    // until every row has parsed. The current employee's Id is stored with each
                    // attachment.
                    attachmentInfos.Add((objectId, objectType, new WcfAttachmentFileInfo(-1, displayName, description, mInfo.CurrentEmployee.Id, fileLink)));
                }
                catch(ToolControlException ex)
                {
                    // IndexOf gives the row's 0-based position in the whole table, so adding 1
                    // yields the spreadsheet-style number. For example, index 4 is reported as
                    // Row: 5.
                    ex.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(r) + 1})";
                    throw;
                }
                catch(Exception ex)
                {
                    // Any other exception is logged and replaced by UnexpectedException at the
                    // data-parsing location, carrying only the row number.
                    Common.Log.Write(ex);
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedException, ConditionLocations.AttachmentImporter_DataParsing, $"({GUIStrings.Row}: {table.Rows.IndexOf(r) + 1})"));
                }
            }

            // attachmentInfos holds one entry per row from startingRow on, in order, so entry i
            // came from table row i + startingRow. With startingRow 1, entry 0 is reported as Row:
            // 2.
            for(int i = 0; i < attachmentInfos.Count; i++)
            {
                (int objectId, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, WcfAttachmentFileInfo attachmentInfo) = attachmentInfos[i];
                try
                {
                    attachmentInfos[i].attachmentInfo.Add(mInfo, attachmentInfos[i].objectType, attachmentInfos[i].objectId);
                }
                catch(ToolControlException ex)
                {
                    LogRowException(ex);
                    ex.Condition.Details += $"({GUIStrings.Row}: {i + startingRow + 1})";
                    throw;
                }
                catch(Exception ex)
                {
                    LogRowException(ex);
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedException, ConditionLocations.AttachmentImporter_Submit, $"({GUIStrings.Row}: {i + startingRow + 1})"));
                }

                void LogRowException(Exception ex)
                {
                    Common.Log.Write(Common.Log.Type.Error, $"{($"({GUIStrings.Row}: {i + startingRow + 1})")};ID:{objectId};TYPE:{objectType};{attachmentInfo.LogInfo()} => {ex}");
                }
            }

            // Reached only when every row has parsed and been added without an exception.
            new MessageOverlayVM(GUIStrings.Success, mInfo).Launch();
        }
    }
}
