/*
 * Applies a change made in the GUI in two steps: the change is sent to the service, whose returned
 * copy replaces the local one, and then the same change is applied to the local database inside a
 * transaction. Each concrete updater supplies three things: the database update manager that does
 * the work (GetUpdater), the service call (InternalUpdateToService) and the events that tell the
 * GUI what changed (FireEvents). The base class creates the update manager on first use and drops
 * it after the service call, so it is rebuilt from the returned copy. Execute runs validation, the
 * service call, the local update and then the events, in that order; the batch updaters override
 * it to only call the service.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Transactions;
using Common;
using Common.EventAggregator;
using Database;
using Database.ChangeLogging;
using Database.Update;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    /// <summary>
    /// Closes the generic base over IDisplayManagerBase; every concrete updater below derives from
    /// this class, so they all share one instance of the static lock.
    /// </summary>
    public abstract class AbstractGuiUpdater : AbstractGuiUpdater<IDisplayManagerBase>, IGuiUpdaterManager
    { }
    
    /// <summary>
    /// Abstract class to process and send changes to an object to the service from the GUI
    /// </summary>
    public abstract class AbstractGuiUpdater<T> : IGuiUpdaterManager<T> where T : IDisplayManagerBase
    {
        /// <summary>
        /// Static, so it is shared by every updater built on the same T; it serialises local
        /// database updates and event-log publishing across all such instances, not just within
        /// one.
        /// </summary>
        private static readonly object mLockObject = new object();
        /// <summary>
        /// Cached update manager; filled on first read of Updater and cleared by
        /// SendUpdateToService.
        /// </summary>
        private IDbUpdateManager mUpdater;

        #region Forced Overrides

        public abstract ConditionLocations ConditionLocation { get; }

        /// <summary>
        /// Fire the events on the event aggregator to notify the gui of changes.
        /// This is not done in the ManageUpdate function as it is best to fire events
        /// after the transaction complete
        /// </summary>
        protected abstract void FireEvents(IEventAggregator eventAggregator);

        /// <summary>
        /// Called through Updater, and possibly more than once per instance because
        /// SendUpdateToService clears the cache; each call should build a manager from the current
        /// update object.
        /// </summary>
        protected abstract IDbUpdateManager GetUpdater();
        /// <summary>
        /// Replace the wcf object with the copy passed back from the service
        /// </summary>
        protected abstract void InternalUpdateToService(T info);        

        #endregion        

        #region Public Functions

        /// <summary>
        /// These three forward to the cached update manager, creating it first if needed.
        /// </summary>
        public string GetUpdateInfo()
        {
            return Updater.GetUpdateInfo();
        }
        public string GetUpdateType()
        {
            return Updater.GetUpdateType();            
        }
        public string GetPreviousInfo()
        {
            return Updater.GetPreviousInfo();            
        }

        private IDbUpdateManager Updater
        {
            get
            {
                // Built on demand, so no manager exists until one is needed, and rebuilt after the
                // service round trip.
                if(mUpdater == null) mUpdater = GetUpdater();
                return mUpdater;
            }
        }

        /// <summary>
        /// Applies the update to the local database under the shared lock, then fires the GUI
        /// events outside the lock after the transaction has committed.
        /// </summary>
        public virtual void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs = true)
        {
            List<WcfEventLog> logs = null;

            lock(mLockObject)
            {
                // The connection is opened inside the scope so it can enlist in the ambient
                // transaction. If the inner ManageUpdate throws, Complete is skipped and the scope
                // rolls back when it is disposed.
                using (var transaction = new TransactionScope())
                {
                    using (var connection = DalFactory.GetDbConnection(logInfo.DbConnectionString))
                    {
                        connection.Open();
                        // The update manager and EventLogDb read the open connection from logInfo,
                        // so it must be set before the inner call.
                        logInfo.DbConnection = connection;
                        logs = ManageUpdate(logInfo, saveEventLogs);
                    }

                    transaction.Complete();
                }

                // logs is null when saveEventLogs is false, so this check also keeps ToArray from
                // running on null.
                if(saveEventLogs)
                {
                    //This publish call is not in the transaction since the updates are not just to the db.
                    //The event logs need to be added to the event log parameter setting as well since they are
                    //stored in memory on the service.
                    eventAggregator.GetEvent<EventUpdateEvent>().Publish(logs.ToArray());
                }
            }
            // Runs after the lock is released and only when everything above succeeded; an
            // exception above means no events are fired.
            FireEvents(eventAggregator);
        }

        /// <summary>
        /// Works on the caller's open connection and opens no transaction of its own, so
        /// logInfo.DbConnection must already be set. Returns null when saveEventLogs is false.
        /// </summary>
        protected List<WcfEventLog> ManageUpdate(LogInfo logInfo, bool saveEventLogs)
        {
            List<WcfEventLog> logs = null;

            //Generate and add event logs to list of event logs managed by other devices
            Updater.ManageUpdate(logInfo);

            if(saveEventLogs)
            {
                // The change logs are produced after the change has been applied and are written
                // through the same connection. Inside the public overload they therefore commit or
                // roll back together with the update.
                logs = Updater.LogChanges(logInfo);
                var elDb = new EventLogDb(logInfo.DbConnection, false);
                elDb.AddEventLogs(logs);
            }

            return logs;
        }

        /// <summary>
        /// Send the update to the service and manage the local copy
        /// </summary>
        /// <param name="info"></param>
        /// <returns>Returns changes made to gui context (e.g. client-entered transaction Id)</returns>
        public virtual LogInfo Execute(T info)
        {
            //First, validate the update locally gives the same result
            ValidateUpdate(info);            

            // In the concrete updaters this call replaces the update object with the service's
            // copy and clears the cached manager, so the local update below is built from what the
            // service returned.
            SendUpdateToService(info);

            // Employee id -1 is passed here and saveEventLogs is false below, so this path writes
            // and publishes no event logs.
            LogInfo logInfo = new LogInfo(info.DbConnectionString, -1, DateTime.UtcNow);
            
            ManageUpdate(logInfo, info.EventManager, false);

            return logInfo;
        }

        public void SendUpdateToService(T info)
        {
            // A service failure surfaces here as a ToolControlException; in that case the reset
            // below is not reached and the cached manager is kept.
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocation, () => InternalUpdateToService(info));

            //Reset the updater before managing the local copy because we want the updates from the local
            //copy and not the version from the service
            mUpdater = null;
        }

        /// <summary>
        /// Virtual so a subclass can add checks; the base only asks the update manager, and an
        /// empty list means the update is valid.
        /// </summary>
        public virtual List<ValidationError> Validate(LogInfo logInfo)
        {
            var invalid = Updater.Validate(logInfo);
            return invalid;
        }

        /// <summary>
        /// Validates on a plain open connection with no transaction and throws instead of returning
        /// the errors. The exception's location comes from the update manager's ConditionLocation,
        /// not this updater's.
        /// </summary>
        public void ValidateUpdate(DbConnectionStringBuilder dbConnectionString)
        {
            using (var connection = DalFactory.GetDbConnection(dbConnectionString))
            {
                connection.Open();
                LogInfo logInfo = new LogInfo(connection, -1, DateTime.UtcNow);
                List<ValidationError> invalid = Validate(logInfo);
                if (invalid.Count > 0)
                {
                    throw new ToolControlValidationException(Updater.ConditionLocation, invalid);
                }
            }
        }

        public void ValidateUpdate(IDisplayManagerBase info)
        {
            ValidateUpdate(info.DbConnectionString);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns the current employee's id for every GUI type except ServiceConfig, which gets
        /// null.
        /// </summary>
        protected int? GetDeviceLoggedInEmployeeIdOverride(IDisplayManagerBase info)
        {
            return info.GuiType != GuiTypes.ServiceConfig
                ? new int?(info.CurrentEmployee.Id)
                : null;
        }

        #endregion
    }

    /// <summary>
    /// Chooses between releasing and requesting a tool responsibility based on mUpdate.IsReleasing;
    /// subclasses still supply the location, events and service call.
    /// </summary>
    public abstract class AbstractToolResponsibilityGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Set by GetUpdater so subclasses can reach the concrete manager; it stays null until
        /// Updater is first read.
        /// </summary>
        protected AbstractToolResponsibilityUpdater mUpdateManager;
        protected WcfToolResponsibilityUpdate mUpdate;        
        protected int mTargetDeviceLocationId;
        protected IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Passed unchanged to whichever manager GetUpdater builds.
        /// </summary>
        protected readonly bool mCanValidateOnLocalDb;

        protected AbstractToolResponsibilityGuiUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId,
            IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb)
        {
            mUpdate = update;
            mTargetDeviceLocationId = targetDeviceLocationId;
            mUdfCache = udfCache;
            mCanValidateOnLocalDb = canValidateOnLocalDb;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            if (mUpdate.IsReleasing)
            {
                mUpdateManager = new ToolResponsibilityReleaser(
                    mUpdate, mTargetDeviceLocationId, mUdfCache, mCanValidateOnLocalDb);
            }
            else
            {
                mUpdateManager = new ToolResponsibilityRequester(
                    mUpdate, mTargetDeviceLocationId, mUdfCache, mCanValidateOnLocalDb);
            }
            return mUpdateManager;
        }
    }


    /// <summary>
    /// Processes a change to an audit type from the GUI
    /// </summary>
    public class AuditTypeGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Replaced by the service's copy in InternalUpdateToService, so after Execute it holds
        /// what the service returned.
        /// </summary>
        public WcfAuditTypeUpdate Update { get; private set; }

        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiAuditTypeUpdater;

        #endregion

        #region Public Functions

        public AuditTypeGuiUpdater(WcfAuditTypeUpdate update)
        {
            Update = update;
        }

        #endregion

        #region Overrides

        protected override IDbUpdateManager GetUpdater()
        {
            return new AuditTypeUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Reads Update after the service call, so the published id is the one in the returned
            // copy.
            eventAggregator.GetEvent<AuditTypeUpdateEvent>().Publish(Update.AuditType.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.AuditTypeUpdate(Update);
        }
        #endregion
    }
    /// <summary>
    /// Sends a single automation through the list-based service call and takes the first element of
    /// the result back as the local copy.
    /// </summary>
    public class AutomationGuiUpdater : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiAutomationUpdater;

        #endregion

        #region Fields

        private WcfAutomation mUpdate;

        #endregion

        #region Public Functions

        public AutomationGuiUpdater(WcfAutomation update)
        {
            mUpdate = update;
        }
        #endregion

        #region Overridable Functions

        protected override IDbUpdateManager GetUpdater()
        {
            return new AutomationUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<AutomationUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // On an empty result, First throws InvalidOperationException inside the service
            // operation. The wrapper turns that into a ToolControlException with
            // PossibleConfigurationError.
            mUpdate = info.ServiceInterface.AutomationUpdate(
                new List<WcfAutomation>() {mUpdate}).First();
        }
        #endregion
    }

    /// <summary>
    /// Sends a batch of automations in one service call. Its Execute does only that: no local
    /// validation, database update or events. The throwing GetUpdater and FireEvents are therefore
    /// not reached through Execute.
    /// </summary>
    public class AutomationGuiMultiUpdater : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiAutomationMultiUpdater;

        #endregion

        #region Fields

        public List<WcfAutomation> Updates { get; private set; }

        #endregion

        #region Public Functions

        public AutomationGuiMultiUpdater(List<WcfAutomation> updates)
        {
            Updates = updates;
        }
        #endregion

        #region Overridable Functions

        protected override IDbUpdateManager GetUpdater()
        {
            throw new NotSupportedException();
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Updates is replaced with the list the service returns.
            Updates = info.ServiceInterface.AutomationUpdate(Updates);
        }

        #endregion

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            // Returns null instead of a LogInfo, since no local update ran.
            return null;
        }
    }

    public class CategoryGuiUpdater : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiCategoryUpdater;

        #endregion

        #region Fields

        private WcfCategoryUpdate mUpdate;

        #endregion

        #region Public Functions

        public CategoryGuiUpdater(WcfCategoryUpdate update)
        {
            mUpdate = update;
        }
        #endregion

        #region Overridable Functions
        protected override IDbUpdateManager GetUpdater()
        {
            return new CategoryUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CategoryUpdateEvent>().Publish(mUpdate.Category.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Same single-item pattern as the automation updater: the update is wrapped in a list
            // and the first returned element replaces the local copy.
            mUpdate = info.ServiceInterface.CategoryUpdates(
                new List<WcfCategoryUpdate>() {mUpdate}).First();
        }
        #endregion
    }

    /// <summary>
    /// Processes multiple category updates at once from the GUI
    /// </summary>
    public class CategoryGuiUpdates : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiCategoryUpdates;

        #endregion

        #region Fields

        public List<WcfCategoryUpdate> Updates { get; private set; }

        #endregion

        #region Public Functions

        public CategoryGuiUpdates(List<WcfCategoryUpdate> updates)
        {
            Updates = updates;
        }
        #endregion

        #region Overridable Functions

        protected override IDbUpdateManager GetUpdater()
        {
            throw new NotSupportedException();
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Updates = info.ServiceInterface.CategoryUpdates(Updates);
        }

        #endregion

        /// <summary>
        /// As with the automation batch, only the service call runs and null is returned.
        /// </summary>
        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            return null;
        }
    }

    /// <summary>
    /// Updates a Certification
    /// </summary>
    public class CertificationGuiUpdater : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiCertificationUpdater;

        #endregion

        #region Fields

        private WcfCertification mUpdate;

        #endregion

        #region Public Functions

        public CertificationGuiUpdater(WcfCertification update)
        {
            mUpdate = update;
        }
        #endregion

        #region Overridable Functions
        protected override IDbUpdateManager GetUpdater()
        {
            return new CertificationUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CertificationUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The returned certification replaces mUpdate, and FireEvents then publishes its Id.
            mUpdate = info.ServiceInterface.CertificationUpdate(mUpdate);
        }
        #endregion
    }
    /// <summary>
    /// Applies a list of compartment updates to the local database. Its own Execute overload takes
    /// the employee id and connection string directly and does not call SendUpdateToService.
    /// </summary>
    public class CompartmentGuiUpdater : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiCompartmentUpdater;

        #endregion

        #region Fields

        public List<WcfCompartmentUpdate> Update { get; private set; }
        /// <summary>
        /// When this is supplied, GetUpdater uses the CompartmentUpdater constructor that takes it
        /// instead of the plain one.
        /// </summary>
        private EventLogInfo mEventLogInfo;

        /// <summary>
        /// Separate from the base's private cache; it holds the manager last built so FireEvents
        /// can read AssociatedToolIds. It is set only when GetUpdater runs, which ManageUpdate
        /// triggers before FireEvents.
        /// </summary>
        private CompartmentUpdater mUpdater;

        #endregion

        #region Public Functions

        public CompartmentGuiUpdater(List<WcfCompartmentUpdate> update, EventLogInfo eventLogInfo = null)
        {
            Update = update;
            mEventLogInfo = eventLogInfo;
        }
        #endregion

        #region Overridable Functions

        protected override IDbUpdateManager GetUpdater()
        {
            if (mEventLogInfo != null)
            {
                mUpdater = new CompartmentUpdater(Update, mEventLogInfo);
            }
            else
            {
                mUpdater = new CompartmentUpdater(Update, false);
            }
            return mUpdater;
        }

        /// <summary>
        /// Fire the events on the event aggregator to notify the gui of changes.
        /// This is not done in the ManageUpdate function as it is best to fire events
        /// after the transaction complete
        /// </summary>
        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CompartmentUpdateEvent>().Publish(Update.Select(x=>x.ID).ToList());
            // Tool events are published only when the update touched at least one tool.
            if (mUpdater.AssociatedToolIds.Count > 0)
            {
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdater.AssociatedToolIds);
            }
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {              
        }

        #endregion

        /// <summary>
        /// Validates first, so an invalid change throws before any transaction is opened. It then
        /// applies the change and, by default, saves and publishes event logs under
        /// currentEmployeeId.
        /// </summary>
        public void Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            ValidateUpdate(dbConnectionString);            

            LogInfo logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }
    }

    /// <summary>
    /// Processes a change to a customization from the GUI
    /// </summary>
    public class CustomizationGuiUpdater : AbstractGuiUpdater
    {
        #region Overrides

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GuiCustomizationUpdater;

        #endregion

        #region Fields

        private WcfCustomizationUpdate mUpdate;

        #endregion

        #region Public Functions

        public CustomizationGuiUpdater(WcfCustomizationUpdate update)
        {
            mUpdate = update;
        }
        #endregion

        #region Overridable Functions

        protected override IDbUpdateManager GetUpdater()
        {
            return new CustomizationUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<CustomizationUpdateEvent>().Publish(mUpdate.Customization.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service's copy replaces mUpdate, and FireEvents then publishes its
            // Customization.ID.
            mUpdate = info.ServiceInterface.CustomizationUpdate(mUpdate);
        }

        #endregion
    }
}
