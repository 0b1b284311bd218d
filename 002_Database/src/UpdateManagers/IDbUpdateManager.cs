using System.Collections.Generic;
using Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    /// <summary>
    /// One change to the database: Validate checks it, ManageUpdate writes it and LogChanges gives
    /// the event logs that describe it.
    /// </summary>
    public interface IDbUpdateManager
    {
        ConditionLocations ConditionLocation { get; }
        List<WcfEventLog> RecordedEvents { get; }

        string GetUpdateType();
        string GetUpdateInfo();
        string GetPreviousInfo();

        List<ValidationError> Validate(LogInfo logInfo);
        void ManageUpdate(LogInfo logInfo);
        List<WcfEventLog> LogChanges(LogInfo logInfo);
    }
}
