/*
 * Applies a batch of tool-in-process records as one database update. Validate checks the records
 * and the optional bag tag, ManageUpdate writes them, and LogChanges hands event logging to the
 * function supplied by the caller. When a bag tag is given, ManageUpdate finds or creates that
 * tag's tracking bag and stamps its tracking ID on every record before saving. Each record that
 * names a tool can also reassign that tool's issued record to an employee or location, and the
 * issued records that change are collected in UpdatedIssuedTools. After the writes, if tracking
 * bags are set to auto-create, bags with no tool in process are deleted along with their tags.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
#endregion

namespace Database.UpdateManagers
{
    public class ToolsInProcessUpdater : IDbUpdateManager
    {
        /// <summary>
        /// The records to write. ManageUpdate changes them in place, overwriting TrackingID
        /// whenever a bag tag is set.
        /// </summary>
        public readonly List<WcfToolInProcess> Updates;
        private readonly string mBagTag;
        /// <summary>
        /// Optional. When it is null, LogChanges returns an empty list.
        /// </summary>
        private readonly Func<List<WcfToolInProcess>, LogInfo, List<WcfEventLog>> mLogGetter;

        public int? UpdateIssuedToEmployeeId { get; }
        public int? UpdateIssuedLocationId { get; }
        public bool ClearIssuedLocationId { get; }
        public bool IsDeleting { get; }
        /// <summary>
        /// The location making the request. While deleting, a record that sits in a compartment is
        /// accepted only if its location equals this value.
        /// </summary>
        private int mRequestingLocation = -1;

        /// <summary>
        /// Filled by ManageUpdate only with issued tools whose fields actually changed. It is never
        /// cleared, so a second call to ManageUpdate adds to the same list.
        /// </summary>
        public List<WcfIssuedTool> UpdatedIssuedTools { get; } = new List<WcfIssuedTool>();

        public ToolsInProcessUpdater(List<WcfToolInProcess> updates, string bagTag, Func<List<WcfToolInProcess>, LogInfo, List<WcfEventLog>> logGetter, int? updateIssuedToEmployeeId, int? updateIssuedLocationId, bool clearIssuedLocationId, int requestingLocation, bool isDeleting)
        {
            Updates = updates;
            mBagTag = bagTag;
            mLogGetter = logGetter;
            UpdateIssuedToEmployeeId = updateIssuedToEmployeeId;
            UpdateIssuedLocationId = updateIssuedLocationId;
            ClearIssuedLocationId = clearIssuedLocationId;
            mRequestingLocation = requestingLocation;
            IsDeleting = isDeleting;
        }

        public ConditionLocations ConditionLocation => ConditionLocations.Updates_ToolsInProcessUpdater;

        /// <summary>
        /// Returns a new empty list on every access. The events for this update come from
        /// LogChanges.
        /// </summary>
        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();
        /// <summary>
        /// No earlier state is captured, so a fixed placeholder is returned.
        /// </summary>
        public string GetPreviousInfo()
        {
            return "(Empty)";
        }
        /// <summary>
        /// Builds one line each for the bag tag, the requesting location and the delete flag, then
        /// one line per record from its LogInfo.
        /// </summary>
        public string GetUpdateInfo()
        {
            var info = new StringBuilder();

            info.AppendLine($"{nameof(mBagTag)}={mBagTag}");
            info.AppendLine($"{nameof(mRequestingLocation)}={mRequestingLocation}");
            info.AppendLine($"{nameof(IsDeleting)}={IsDeleting}");

            Updates.ForEach(pt => info.AppendLine(pt.LogInfo()));

            return info.ToString();
        }
        public string GetUpdateType()
        {
            return $"{nameof(ToolsInProcessUpdater)}";
        }
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Falls back to an empty list when either the getter or its result is null.
            return mLogGetter?.Invoke(Updates, logInfo) ?? new List<WcfEventLog>();
        }
        public void ManageUpdate(LogInfo logInfo)
        {
            var tagDb = new TagDb(logInfo.DbConnection);
            var bagDb = new TrackingBagDb(logInfo.DbConnection);

            // With no bag tag, each record keeps whatever TrackingID it already carries.
            if (mBagTag != null)
            {
                int trackingId;

                var tag = tagDb.GetByTag(mBagTag);
                if (tag != null)
                {
                    // Reading .Value throws if the tag has no tracking ID. ValidateBagTag reports
                    // that case as NotFound_TrackingId.
                    trackingId = tag.TrackingID.Value;
                }
                else
                {
                    // No tag exists yet, so a new tracking bag is created and a tag is added that
                    // points to it.
                    trackingId = bagDb.Add();
                    tagDb.Add(new WcfTag(mBagTag, null, null, null, trackingId));
                }

                Updates.ForEach(u => u.TrackingID = trackingId);
            }

            var tipDb = new ToolsInProcessDb(logInfo.DbConnection);
            var tiphDb = new ToolProcessHistoryDb(logInfo.DbConnection);
            var itool1Db = new IssuedToolDb(logInfo.DbConnection);

            foreach (var update in Updates)
            {
                // A delete removes the row and then sets a completion time, equal to the log time,
                // on history entries still active for that process ID.
                if (IsDeleting)
                {
                    tipDb.Delete(update);
                    tiphDb.UpdateCompletionTimeByProcessIdForActiveProcesses(update.Id, logInfo.LogTime);
                }
                else
                {
                    // An Id of zero or less marks a new record: for example, Id 0 is added
                    // together with a history row, while Id 15 is updated in place.
                    if (update.Id <= 0)
                    {
                        tipDb.Add(update);
                        tiphDb.Add(update.Id);
                    }
                    else
                    {
                        tipDb.Update(update);
                    }
                }

                // Issued-tool reassignment runs for deletes as well as saves.
                if (update.ToolID.HasValue)
                {
                    var itool = itool1Db.GetById(update.ToolID.Value);
                    if (itool != null)
                    {
                        var changed = false;

                        // The employee is reassigned only when one was requested and it differs
                        // from the current one.
                        if (UpdateIssuedToEmployeeId != null && itool.EmployeeId != UpdateIssuedToEmployeeId.Value)
                        {
                            itool.EmployeeId = UpdateIssuedToEmployeeId.Value;
                            changed = true;
                        }

                        // Clearing the location takes priority over UpdateIssuedLocationId. Either
                        // kind of location change also blanks GenericId and WorkOrder.
                        if (ClearIssuedLocationId)
                        {
                            if (itool.LocationId != null)
                            {
                                itool.LocationId = null;
                                itool.GenericId = null;
                                itool.WorkOrder = null;
                                changed = true;
                            }
                        }
                        else if (UpdateIssuedLocationId != null && itool.LocationId != UpdateIssuedLocationId)
                        {
                            itool.LocationId = UpdateIssuedLocationId;
                            itool.GenericId = null;
                            itool.WorkOrder = null;
                            changed = true;
                        }

                        // IssuedTime is reset only when a field changed, so tools left unchanged
                        // keep their original time and are not reported.
                        if (changed)
                        {
                            itool.IssuedTime = logInfo.LogTime;
                            itool1Db.Update(itool);
                            UpdatedIssuedTools.Add(itool);
                        }
                    }
                }
            }

            var settings = new ServiceParametersDb(logInfo.DbConnection);
            // The cleanup is not limited to this batch. Every bag with no tool in process is
            // removed, its tag first and then the bag itself.
            if (settings.GetTrackingBagsAutoCreate())
            {
                new WcfTrackingBagGetter(logInfo.DbConnection).FilterByNoToolInProcess().ForEach(otb =>
                {
                    Log.Write($"Deleting orphaned tracking bag: {otb.LogInfo()}");
                    tagDb.Delete(otb.Tag);
                    bagDb.Delete(otb.Id);
                });
            }
        }
        /// <summary>
        /// Every error is collected into one list; validation does not stop at the first problem.
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var errorList = new List<ValidationError>();

            if (mBagTag != null)
            {
                errorList.AddRange(ValidateBagTag(logInfo.DbConnection, mBagTag));
            }

            var dao = new WcfToolInProcessGetter(logInfo.DbConnection);
            foreach (var update in Updates)
            {
                if (update.ToolID != null)
                {
                    // A record cannot name both kinds of tool. After this error, the record's
                    // other checks are skipped.
                    if (update.PersonalToolID != null)
                    {
                        errorList.Add(new ValidationError(-1, ValidationErrorTypes.InvalidData, FieldTypes.ToolId, "", $"One must be blank: {FieldTypes.ToolId} / {FieldTypes.PersonalToolId}"));
                        continue;
                    }

                    var toolInProcess = dao.GetByToolId(update.ToolID.Value);

                    // A delete needs an existing row. A tool in a compartment can be deleted only
                    // from its own location: a compartment at location 3 with a requesting
                    // location of 5 is rejected.
                    if (IsDeleting)
                    {
                        if (toolInProcess == null)
                        {
                            errorList.Add(new ValidationError(-1, ValidationErrorTypes.NotFound_Tool, FieldTypes.ToolId, update.ToolID.Value.ToString(), null));
                        }
                        else if (toolInProcess.Compartment != null && toolInProcess.LocationId != mRequestingLocation)
                        {
                            errorList.Add(new ValidationError(-1, ValidationErrorTypes.InvalidData_Process_CannnotDelete, FieldTypes.ToolId, update.ToolID.Value.ToString(), "Tool in compartment"));
                        }
                    }
                    else if (toolInProcess != null && toolInProcess.Id != update.Id)
                    {
                        errorList.Add(new ValidationError(toolInProcess.Id, ValidationErrorTypes.ItemAlreadyExists, FieldTypes.ToolId, update.ToolID.Value.ToString(), null));
                    }
                }
                else
                {
                    // Applies the same rules as above, keyed on the personal tool ID.
                    if (update.PersonalToolID != null)
                    {
                        var toolInProcess = dao.GetByPersonalToolId(update.PersonalToolID.Value);

                        if (IsDeleting)
                        {
                            if (toolInProcess == null)
                            {
                                errorList.Add(new ValidationError(-1, ValidationErrorTypes.NotFound_Tool, FieldTypes.PersonalToolId, update.PersonalToolID.Value.ToString(), null));
                            }
                            else if (toolInProcess.Compartment != null && toolInProcess.LocationId != mRequestingLocation)
                            {
                                errorList.Add(new ValidationError(-1, ValidationErrorTypes.InvalidData_Process_CannnotDelete, FieldTypes.PersonalToolId, update.PersonalToolID.Value.ToString(), "Personal tool in compartment"));
                            }
                        }
                        else if (toolInProcess != null && toolInProcess.Id != update.Id)
                        {
                            errorList.Add(new ValidationError(toolInProcess.Id, ValidationErrorTypes.ItemAlreadyExists, FieldTypes.PersonalToolId, update.PersonalToolID.Value.ToString(), null));
                        }
                    }
                    else
                    {
                        // Reached when a record names neither a tool nor a personal tool.
                        errorList.Add(new ValidationError(-1, ValidationErrorTypes.InvalidData_IsEmpty, FieldTypes.ToolId, string.Empty, $"{GUIStrings.CannotBeBlank}: {FieldTypes.ToolId} / {FieldTypes.PersonalToolId}"));
                    }
                }
            }

            if (!IsDeleting)
            {
                // Every tool sharing a tracking ID must share one location, counting both the
                // batch and rows already stored. Rows without a tracking ID are not checked.
                // With a bag tag every row joins that one bag, so the whole batch must share one
                // location instead.
                if (mBagTag != null)
                {
                    // Locations 4, 4 and 7 give the distinct list [4, 7], so the error reports 7
                    // as the value.
                    var bagLocationIds = Updates.Select(u => u.LocationId).Distinct().ToList();
                    if (bagLocationIds.Count > 1)
                    {
                        errorList.Add(new ValidationError(Updates.First().Id, ValidationErrorTypes.InvalidData, FieldTypes.LocationId, bagLocationIds[1].ToString(), $"Multiple Locations are not allowed for a single tracking ID: BagTag={mBagTag}; Locations={string.Join(",", bagLocationIds)}"));
                    }
                }
                // When a bag tag is set, this filter matches no records, so no groups are formed.
                // Any conflict with rows already in the bag is prevented by ValidateBagTag, which
                // requires the bag to be empty.
                var trackingIdUpdates = Updates.Where(u => mBagTag == null && u.TrackingID != null).GroupBy(u => u.TrackingID);
                foreach (var g in trackingIdUpdates)
                {
                    var updateLocationIds = g.Select(u => u.LocationId).Distinct().ToList();
                    // Do the updates contain more than one Location ID?
                    if (updateLocationIds.Count > 1)
                    {
                        errorList.Add(new ValidationError(g.First().Id, ValidationErrorTypes.InvalidData, FieldTypes.LocationId, updateLocationIds[1].ToString(), $"Multiple Locations are not allowed for a single tracking ID: TrackingID={g.Key}; Locations={string.Join(",", updateLocationIds)}"));
                    }
                    // Do the updates conflict with the current database state?
                    else
                    {
                        var updateIds = g.Select(u => u.Id);

                        // Stored rows that are part of this batch are left out, because the
                        // batch's own values replace them. For example, a group with tracking ID 9
                        // at location 2 conflicts with a stored row, Id 30 at location 5 on
                        // tracking ID 9, that is not in the batch.
                        var conflictingToolInProcess = dao.FilterByTrackingId(g.Key.Value).Where(tip => !updateIds.Contains(tip.Id)).FirstOrDefault(tip => tip.LocationId != g.First().LocationId);
                        if (conflictingToolInProcess != null)
                        {
                            errorList.Add(new ValidationError(g.First().Id, ValidationErrorTypes.InvalidData, FieldTypes.LocationId, updateLocationIds[0].ToString(), $"Multiple Locations are not allowed for a single tracking ID: TrackingID={g.Key}; " + $"{g.First().LocationId}(ID:{g.First().Id}) != {conflictingToolInProcess.LocationId}(ID:{conflictingToolInProcess.Id})"));
                        }
                    }
                }
            }

            return errorList;
        }

        /// <summary>
        /// Public and static, so the bag tag can be checked without building an updater. An
        /// existing tag must have a tracking ID, and no tool in process may already use it.
        /// </summary>
        public static List<ValidationError> ValidateBagTag(DbConnection dbConnection, string bagTag)
        {
            var errorList = new List<ValidationError>();

            var tag = new TagDb(dbConnection).GetByTag(bagTag);

            if (tag != null)
            {
                if (tag.TrackingID == null)
                {
                    errorList.Add(new ValidationError(-1, ValidationErrorTypes.NotFound_TrackingId, FieldTypes.Id, bagTag, null));
                }
                else if (new WcfToolInProcessGetter(dbConnection).FilterByTrackingId(tag.TrackingID.Value).Count > 0)
                {
                    errorList.Add(new ValidationError(-1, ValidationErrorTypes.ItemAlreadyExists, FieldTypes.Id, bagTag, null));
                }
            }
            else
            {
                // A missing tag is an error only when the auto-create parameter is explicitly
                // false. A missing parameter or a null value passes, and ManageUpdate then creates
                // the tag.
                var trackingAutoCreate = new ServiceParametersDb(dbConnection).Get(ParameterNamesService.TrackingBagsAutoCreate);
                if (trackingAutoCreate?.ValueBoolean == false)
                {
                    errorList.Add(new ValidationError(-1, ValidationErrorTypes.NotFound_TagID, FieldTypes.Id, bagTag, null));
                }
            }

            return errorList;
        }
    }
}
