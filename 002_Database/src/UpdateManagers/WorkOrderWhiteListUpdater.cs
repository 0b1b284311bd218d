/*
 * Replaces the entire work order white list with the entries in the update. No previous state is
 * kept, so GetPreviousInfo returns "na", and LogChanges always reports one Updated event whatever
 * the contents were.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Linq;


namespace Database.UpdateManagers
{
    public class WorkOrderWhiteListUpdater : IDbUpdateManager
    {
        private readonly WcfWorkOrderWhiteListUpdate mUpdate;

        public ConditionLocations ConditionLocation { get; } = (ConditionLocations)1843;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public WorkOrderWhiteListUpdater(WcfWorkOrderWhiteListUpdate update)
        {
            mUpdate = update;
        }

        public string GetUpdateType() => nameof(WorkOrderWhiteListUpdater);

        public string GetUpdateInfo() => mUpdate?.LogInfo() ?? "(Empty)";

        public string GetPreviousInfo() => "na";

        public List<WcfEventLog> LogChanges(LogInfo logInfo) => new List<WcfEventLog>
        {
            WorkOrderWhiteListLogBuilder.Updated(logInfo.LogTime, logInfo.EmployeeId)
        };

        public List<ValidationError> Validate(LogInfo logInfo) => WcfWhiteListUpdateValidator.Validate(mUpdate);

        public void ManageUpdate(LogInfo logInfo)
        {
            WorkOrderWhiteListDb whiteListDb = new WorkOrderWhiteListDb(logInfo.DbConnection);
            // Every entry is deleted before the update's entries are added, so the stored list
            // ends up holding exactly the update's entries and anything not in it is gone.
            whiteListDb.DeleteAll();
            whiteListDb.Add(mUpdate.WhiteList.ToList());
        }
    }
}
