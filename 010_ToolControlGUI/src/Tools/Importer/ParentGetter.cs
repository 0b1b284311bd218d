/*
 * Links each imported tool row to its parent update. Restart must run first for each import pass:
 * it picks the parent-key column and seeds the list of known parents with the top-level parent
 * under a null key. For every row, GetParentUpdate looks up the parent named by the row's
 * reference, and parks the row if that parent has not been seen yet. Once a row's update exists,
 * UpdateParentList registers it under the row's key and re-enqueues any parked rows that refer to
 * it. CheckForOrphans ends the pass by failing if any row is still parked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    class ParentGetter : AbstractToolImporterGetter
    {
        private readonly int? mTopLevelParentId;
        private readonly int? mTopLevelParentHomeLocationId;
        private readonly WcfToolsParentChild[] mTopLevelParentExistingChildren;
        /// <summary>
        /// Pairs of (parent key, update); the top-level parent is the entry whose key is null.
        /// </summary>
        private List<(string, WcfToolChangeUpdate)> mParentUpdates;
        /// <summary>
        /// Pairs of (parent reference, row) for rows whose parent key has not appeared yet.
        /// </summary>
        private List<(string, DataRow)> mWaitingForParent;
        /// <summary>
        /// Null when no parent-key field was chosen; in that case UpdateParentList registers
        /// nothing.
        /// </summary>
        private int? mParentKeyIndex;
        private int mParentRefIndex;

        public ParentGetter(IDisplayManagerInfo info, int? topLevelParentId, int? topLevelParentHomeLocationId,
            WcfToolsParentChild[] topLevelParentExistingChildren)
            : base(info)
        {
            mTopLevelParentId = topLevelParentId;
            mTopLevelParentHomeLocationId = topLevelParentHomeLocationId;
            mTopLevelParentExistingChildren = topLevelParentExistingChildren ?? new WcfToolsParentChild[0];
            // Only the id is set, because this update exists only to carry the top-level parent's
            // KitTools list.
            TopLevelParentUpdate = mTopLevelParentId.HasValue
                ? new WcfToolChangeUpdate(mTopLevelParentId.Value, null, null, null, null, null, null, null,
                    null, null, null, null)
                : null;
        }

        public void Restart(NameId[] mappedColumns)
        {
            ToolImportMappableFields? parentKeyField = GetParentKeyField(mappedColumns);
            mParentKeyIndex = parentKeyField.HasValue
                ? FindMappedColumn((int)parentKeyField.Value, mappedColumns)
                : (int?)null;
            mParentRefIndex = FindMappedColumn((int)ToolImportMappableFields.ParentReference, mappedColumns);
            mParentUpdates = new List<(string, WcfToolChangeUpdate)>();
            mWaitingForParent = new List<(string, DataRow)>();
            if(mTopLevelParentId.HasValue) {
                // Each restart resets KitTools to a fresh array of the children that existed
                // before the import.
                TopLevelParentUpdate.KitTools = mTopLevelParentExistingChildren?.ToArray();
                mParentUpdates.Add((null, TopLevelParentUpdate));
            }
        }

        public WcfToolChangeUpdate TopLevelParentUpdate { get; private set; }

        /// <summary>
        /// Returns null unless ParentReference is mapped. If Tag is also mapped, the key is the
        /// ParentKey field. Otherwise the user picks one of the mapped columns valid as a parent
        /// key, and the chosen option's action sets parentKeyField through the closure. If no
        /// option runs, the result stays null.
        /// </summary>
        private ToolImportMappableFields? GetParentKeyField(NameId[] mappedColumns)
        {
            ToolImportMappableFields? parentKeyField = null;
            if(FindMappedColumn((int)ToolImportMappableFields.ParentReference, mappedColumns) >= 0) {
                if(FindMappedColumn((int)ToolImportMappableFields.Tag, mappedColumns) >= 0) {
                    parentKeyField = ToolImportMappableFields.ParentKey;
                } else {
                    var validParentFields = mappedColumns.Where(mc => mc != null && ((ToolImportMappableFields)mc.Id).IsValidParentKey())
                        .Select(mc => (mc.DisplayName, new Action(() => {
                            parentKeyField = (ToolImportMappableFields)mc.Id;
                        }))).ToList();
                    CreatePromptAndWaitForResult(
                        $"{GUIStrings.Select}: {GUIStrings.Key} ({GUIStrings.Parent})",
                        validParentFields, ConditionLocations.ImportTools_ParentKeyPrompt_ResultsSelectionFatal);
                }
            }
            return parentKeyField;
        }

        /// <summary>
        /// A blank reference returns the top-level entry, or a default tuple with a null update
        /// when there is no top-level parent. Matching ignores case, so with keys "k1" and "K1"
        /// both registered, the reference "K1" matches twice and throws. With no match, the row is
        /// parked and a null update is returned with the reference.
        /// </summary>
        public (string,WcfToolChangeUpdate) GetParentUpdate(DataRow row)
        {
            string parentRef = GetOptionalStringField(row, mParentRefIndex, null);
            if(string.IsNullOrWhiteSpace(parentRef)) {
                return mParentUpdates.FirstOrDefault(pu => pu.Item1 == null);
            }
            IEnumerable<(string, WcfToolChangeUpdate)> parentUpdate
                = mParentUpdates.Where(u => IsParent(parentRef, u.Item1));
            // Duplicates can occur because UpdateParentList adds keys without checking for
            // existing ones.
            if(parentUpdate.Count() > 1) {
                throw new ToolControlValidationException(ConditionLocations.ImportTools_AddParentChild_MoreThanOne,
                    new List<ValidationError>() { new ValidationError(-1, ValidationErrorTypes.MultipleValuesFound,
                        FieldTypes.String, parentRef, $"{GUIStrings.Key} ({GUIStrings.Parent})") }
                );
            }
            WcfToolChangeUpdate update = parentUpdate.FirstOrDefault().Item2;
            if(update == null) {
                mWaitingForParent.Add((parentRef, row));
            }
            return (parentRef, update);
        }

        /// <summary>
        /// Rows with a blank key are not registered, so nothing can name them as a parent. The
        /// ToList snapshot is needed because removing entries from mWaitingForParent while
        /// enumerating it directly would throw. The parked rows go back into the caller's queue, so
        /// GetParentUpdate sees them again and can now find their parent.
        /// </summary>
        public void UpdateParentList(Queue<DataRow> rows, DataRow row, WcfToolChangeUpdate update)
        {
            if(mParentKeyIndex.HasValue) {
                string parentKey = GetOptionalStringField(row, mParentKeyIndex.Value, null);
                if(string.IsNullOrWhiteSpace(parentKey)) {
                    return;
                }
                mParentUpdates.Add((parentKey, update));
                foreach(var wfp in mWaitingForParent.Where(wfp => IsParent(wfp.Item1, parentKey)).ToList()) {
                    mWaitingForParent.Remove(wfp);
                    rows.Enqueue(wfp.Item2);
                }
            }
        }

        private bool IsParent(string parentRef, string parentKey)
        {
            return parentRef?.Equals(parentKey, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// The top-level update holds no home location, so its stored id is used instead. Any other
        /// parent gives its ToolChange.HomeLocationID, and a null parent gives null.
        /// </summary>
        public int? GetParentHomeLocationId(WcfToolChangeUpdate parentUpdate)
        {
            return parentUpdate != null && parentUpdate.Id == TopLevelParentUpdate?.Id
                ? mTopLevelParentHomeLocationId
                : parentUpdate?.ToolChange.HomeLocationID;
        }

        public void CheckForOrphans()
        {
            // Only the first orphan's reference is reported, even when several rows are still
            // waiting.
            if(mWaitingForParent.Count() > 0) {
                throw new ToolControlValidationException(ConditionLocations.ImportTools_CheckForOrphans_Fault,
                    new List<ValidationError>() { new ValidationError(-1, ValidationErrorTypes.ParentNotFound,
                        FieldTypes.String, mWaitingForParent.First().Item1, $"{GUIStrings.Key} ({GUIStrings.Parent})") }
                );
            }
        }

    }
}
