/*
 * Declares an updater that handles a LogInfo entry through ManageUpdate, validates it into a list
 * of ValidationError, and sends update info of type T to the service. The non-generic form uses
 * the display manager itself as T. It also reports the update type and the current and previous
 * info as text, plus a ConditionLocations value.
 */
using System.Data.Common;
using System.Data.SQLite;
using Common;
using Common.EventAggregator;
using Database.ChangeLogging;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public interface IGuiUpdaterManager<T>
    {
        void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs = false);

        string GetUpdateType();
        string GetUpdateInfo();
        string GetPreviousInfo();
        void SendUpdateToService(T info);

        System.Collections.Generic.List<ValidationError> Validate(LogInfo logInfo);
       
        void ValidateUpdate(IDisplayManagerBase info);
        void ValidateUpdate(DbConnectionStringBuilder dbConnectionString);

        ConditionLocations ConditionLocation { get; }
    }

    /// <summary>
    /// An updater whose service info is the display manager itself.
    /// </summary>
    public interface IGuiUpdaterManager : IGuiUpdaterManager<IDisplayManagerBase>
    {
    }
}
