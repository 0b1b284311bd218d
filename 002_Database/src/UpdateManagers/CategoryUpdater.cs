/*
 * Applies a category change, together with its master-tool list, and on service databases also
 * records the event logs produced. ManageUpdate loads the stored category by the update's id into
 * mPreviousItem, which GetPreviousInfo and LogChanges later compare against. A delete first
 * empties the category's master-tool links and then removes the stored row. A save adds or updates
 * the category, then replaces its master-tool links when a list is supplied. Events reach
 * RecordedEvents only on the service path.
 */
using System.Collections.Generic;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.Update;
using Database.Validators;


namespace Database.UpdateManagers
{
    public class CategoryUpdater : IDbUpdateManager
    {
        private readonly WcfCategoryUpdate mUpdate;
        private WcfCategory mPreviousItem;
        /// <summary>
        /// Chooses between the event-returning CategoryMasterToolsDb built from LogInfo and the
        /// plain one built from the connection; it is also passed to CategoryDb and EventLogDb.
        /// </summary>
        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation => ConditionLocations.LocationExists | ConditionLocations.CategoryExists | ConditionLocations.MasterToolsExist;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public CategoryUpdater(WcfCategoryUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType()
        {
            return "CategoryUpdater";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Compares the category inside the update with the stored one, so it reflects the
            // database only after ManageUpdate has filled mPreviousItem.
            return CategoryChangeLogger.LogChanges(mUpdate.Category, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfCategoryUpdateValidator.Validate(mUpdate);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var updateDb = new CategoryDb(logInfo.DbConnection, mIsServiceDb);
            var getter = new WcfCategoryGetter(logInfo.DbConnection);
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Category.Id);
            if (mUpdate.Delete)
            {
                // A delete for a category that is not stored does nothing and writes no log.
                if (mPreviousItem != null)
                {
                    if (mIsServiceDb)
                    {
                        // Passing an empty list removes every master-tool link for the category
                        // before the row itself is deleted.
                        RecordedEvents.AddRange(new CategoryMasterToolsDb(logInfo).UpdateMasterToolsForCategory(mUpdate.Category.Id, new List<int>()));
                        // The Deleted entry uses the stored name from mPreviousItem. It is written
                        // to the event log table and also returned through RecordedEvents.
                        var eventLog = ToolControlSystem.EventLog.DbChange.CategoryLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Category.Id, mPreviousItem.Name);
                        new EventLogDb(logInfo.DbConnection, mIsServiceDb).AddEventLog(eventLog);
                        RecordedEvents.Add(eventLog);
                    }
                    else
                    {
                        new CategoryMasterToolsDb(logInfo.DbConnection).UpdateMasterToolsForCategory(mUpdate.Category.Id, new List<int>());
                    }
                    // The stored item, not the update, is handed to the delete.
                    updateDb.Delete(mPreviousItem);
                }
            }
            else
            {
                if (mPreviousItem == null)
                {
                    updateDb.Add(mUpdate.Category);
                }
                else
                {
                    updateDb.Update(mUpdate.Category);
                }
                if (mUpdate.MasterToolIds != null)     // if this is null we assume it was not updated.
                {
                    if (mIsServiceDb)
                    {
                        // The supplied ids replace the current set, so an empty but non-null list
                        // removes every link, just as the delete path does.
                        RecordedEvents.AddRange(new CategoryMasterToolsDb(logInfo).UpdateMasterToolsForCategory(mUpdate.Category.Id, mUpdate.MasterToolIds));
                    }
                    else
                    {
                        new CategoryMasterToolsDb(logInfo.DbConnection).UpdateMasterToolsForCategory(mUpdate.Category.Id, mUpdate.MasterToolIds);
                    }
                }
            }
        }

    }
}
