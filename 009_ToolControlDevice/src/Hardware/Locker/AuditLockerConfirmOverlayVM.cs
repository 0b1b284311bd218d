/*
 * Presents one audit as a confirmation overlay. The constructor loads a tool display cache and,
 * for Statused and Maintenanced audits, the type ids to match, then builds a filtered, sorted view
 * of the supplied tools on the UI thread. The view's filter decides which tools the user sees from
 * the audit's tool type and those ids. While the overlay is open, tool update events reload the
 * matching displays and refresh the view, and an RFID ready-for-logout event cancels the overlay.
 * Confirm or Exception builds one DrawerAudited event log, hands it with the audit to the results
 * callback, then finishes the overlay, which drops both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Data;
using Common;
using Common.EventAggregator.Events;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using Database;
using Database.DisplayClasses;
using Database.Update;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlDevice.Audit;
using static ToolControlDevice.Events;
using System.Data.Common;

namespace ToolControlDevice.Hardware.Locker {
    public class AuditLockerConfirmOverlayVM : AbstractOverlayVM, IToolGridDevice, IFilteredDataGridColumns {
        /// <summary>
        /// Built once in the constructor from an open connection, then reused by every tool reload
        /// and by PrimaryHeader.
        /// </summary>
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly Action<AuditScreenObject, List<WcfEventLog>> mResultsCallback;
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Status or maintenance type ids the filter matches against; for those audit types an
        /// empty list means any status or maintenance counts.
        /// </summary>
        private readonly List<int> mFilterIdMatches;
        /// <summary>
        /// Held by OnToolUpdateEvent while it walks and reloads the collection.
        /// </summary>
        private readonly object mCollectionLockObject = new object();

        /// <summary>
        /// Assigned inside the UI-thread delegate in the constructor; ToolsView is the default view
        /// over it.
        /// </summary>
        private ObservableCollectionRange<AuditToolDisplay> mToolCollection;

        public AuditLockerConfirmOverlayVM(AuditScreenObject audit, IEnumerable<AuditToolDisplay> auditTools, IDeviceInfo deviceInfo, Action<AuditScreenObject, List<WcfEventLog>> resultsCallback, bool isLastConfirm)
            : base(deviceInfo) {
            this.Audit = audit;
            mDeviceInfo = deviceInfo;
            mResultsCallback = resultsCallback;
            this.UserInstructions = audit.AuditType.CustomText.ToString();
            // The door-close hint is added only to the last audit in the queue, and only when the
            // audit type assumes confirmation at this location type; in that case the locker
            // manager confirms this overlay itself on the next door status update.
            this.ConfirmInstructions = isLastConfirm && audit.AuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType) ? GUIStrings.Confirm + "\n(Close Door)" : GUIStrings.Confirm;

            this.ConfirmCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.AuditLockerConfirm_ConfirmCommand, GuiShared.HandlerType.DisplayOverlay) {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => ConfirmCommandExecute()
            };
            this.ExceptionCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.AuditLockerConfirm_ExceptionCommand, GuiShared.HandlerType.DisplayOverlay) {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => ExceptionCommandExecute()
            };
            this.EditInstanceCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.AuditLockerConfirm_EditInstance, GuiShared.HandlerType.DisplayOverlay) {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => this.EditInstanceCommandExecute(x)
            };

            //Init caches
            using(DbConnection dbCon = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString)) {
                // The cache and the filter ids must both exist before the view below is created,
                // because the filter set on that view reads mFilterIdMatches.
                dbCon.Open();
                mToolDisplayCache = new ToolDisplayCache(dbCon, mDeviceInfo.UserDefinedFieldCache);
                mFilterIdMatches = GetFilterIdMatchList(this.Audit.AuditType, dbCon);
            }

            // Materialised before the UI-thread delegate, so the enumerable is consumed on the
            // calling thread.
            List<AuditToolDisplay> auditToolList = auditTools.ToList();
            //NOTE: Have to create collection view on UI Thread
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
                this.mToolCollection = new ObservableCollectionRange<AuditToolDisplay>(auditToolList);
                this.ToolsView = CollectionViewSource.GetDefaultView(this.mToolCollection);
                this.ToolsView.Filter = this.ToolsViewFilter;
                // Sorts descending by issued-tool description string; the sort lives on the view,
                // so the collection keeps the order it was supplied in.
                this.ToolsView.SortDescriptions.Add(new SortDescription(nameof(ToolDisplay.IssuedToolDescriptionString), ListSortDirection.Descending));
            });
            // Refreshes the view so the filter and sort apply to the initial items.
            BaseThreadHelper.RefreshOnUIThread(this.ToolsView, true);

            //Subscribe to live updates
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.UIThread, true);
            // Both subscriptions are delivered on the UI thread and are released in OnFinished.
            mDeviceInfo.EventManager.GetEvent<ToolControlDevice.Events.RfidHardwareReadyForLogout>().Subscribe(OnRfidHardwareReadyForLogout, ThreadOption.UIThread, true);
        }

        /// <summary>
        /// Unsubscribes before the base finishes, so no tool update or RFID event reaches an
        /// overlay that is closing. SendResults reaches this only after the callback has run.
        /// </summary>
        protected override void OnFinished() {
            //Unsubscribe to live updates
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            mDeviceInfo.EventManager.GetEvent<ToolControlDevice.Events.RfidHardwareReadyForLogout>().Unsubscribe(OnRfidHardwareReadyForLogout);
            
            base.OnFinished();
        }

        public override void Activate() {
            // The audio prompt for the audit's tool type is published before the base activation
            // runs.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(GetAudioPrompt(this.Audit.AuditType.ToolType));

            base.Activate();
        }


        public string UserInstructions { get; }
        public string ConfirmInstructions { get; }

        //Commands
        public ICommand ConfirmCommand { get; }
        public ICommand ExceptionCommand { get; }
        public ICommand EditInstanceCommand { get; }

        public ICollectionView ToolsView { get; private set; }
        /// <summary>
        /// Read through the cache on every get rather than stored.
        /// </summary>
        public string PrimaryHeader { get => mToolDisplayCache.PrimaryHeaderGetter(); }
        public bool EmphasizeLocationDisplay => false;
        public bool IsFilterVisible { get => false; }

        public AuditScreenObject Audit { get; }


        /// <summary>
        /// Alerted, plain (None) and Issued audits filter on tool flags alone, so they get an empty list.
        /// An unlisted tool type throws rather than letting every tool through.
        /// </summary>
        public static List<int> GetFilterIdMatchList(WcfAuditType auditType, DbConnection dbConnection) {
            // Statused and Maintenanced look up the type ids linked to this audit type's Id
            // through a new AuditTypeDb on the caller's open connection.
            switch(auditType.ToolType) {
                case AuditToolTypes.Alerted:
                case AuditToolTypes.None:
                case AuditToolTypes.Issued:
                    return new List<int>(0);
                case AuditToolTypes.Statused:
                    return new AuditTypeDb(dbConnection, false).GetStatusTypeIdsForAuditTypeId(auditType.Id);
                case AuditToolTypes.Maintenanced:
                    return new AuditTypeDb(dbConnection, false).GetMaintenanceTypeIdsForAuditTypeId(auditType.Id);
                default:
                    throw new NotImplementedException(auditType.ToolType.ToString());
            }
        }
        /// <summary>
        /// Maps the audit tool type to the sound played on Activate. Alerted and Statused share one
        /// prompt, and an unlisted type throws.
        /// </summary>
        public static SoundInfo GetAudioPrompt(AuditToolTypes auditToolType) {
            switch(auditToolType) {
                case AuditToolTypes.Issued:
                    return new SoundInfo(SoundFiles.LockerVerifyIssue);
                case AuditToolTypes.Maintenanced:
                    return new SoundInfo(SoundFiles.LockerVerifyMaintenance);
                case AuditToolTypes.Alerted:
                case AuditToolTypes.Statused:
                    return new SoundInfo(SoundFiles.LockerVerifyService);
                case AuditToolTypes.None:
                    return new SoundInfo(SoundFiles.None); //No sound
                default:
                    throw new NotImplementedException(auditToolType.ToString());
            }
        }
        /// <summary>
        /// Shared by the instance filter. A null tool is hidden, which is also the result when a
        /// view item is not an AuditToolDisplay.
        /// </summary>
        public static bool ToolsViewFilter(ToolDisplay tool, AuditToolTypes auditToolType, List<int> filterIdMatches) {
            if(tool == null) return false;
            switch(auditToolType) {
                case AuditToolTypes.None:
                case AuditToolTypes.Issued:
                    // Issued and plain audits show tools that are issued, plus tools that are not
                    // part of a kit.
                    return tool.IsIssued || !tool.IsInKit;
                case AuditToolTypes.Alerted:
                    return tool.IsStatusAlerted;
                case AuditToolTypes.Statused:
                    // With ids configured, a tool shows if any of its statuses has a listed type:
                    // ids {3, 7} and status types {5, 7} pass. With no ids, any status at all is
                    // enough.
                    if(filterIdMatches.Count > 0)
                        return tool.ToolStatusesCollection.Any(ts => filterIdMatches.Contains(ts.StatusType.Id));
                    return tool.ToolStatusesCollection.Count > 0;
                case AuditToolTypes.Maintenanced:
                    // Same rule for maintenances, matched through each one's master maintenance
                    // type id; with no ids, any maintenance passes.
                    if(filterIdMatches.Count > 0)
                        return tool.ToolMaintenances.Any(ts => filterIdMatches.Contains(ts.MasterMaintenance.MaintenanceTypeId));
                    return tool.ToolMaintenances.Count > 0;
                default:
                    throw new NotImplementedException(auditToolType.ToString());
            }
        }

        private void ExceptionCommandExecute() {
            this.SendResults(false);
        }
        private void ConfirmCommandExecute() {
            this.SendResults(true);
        }
        /// <summary>
        /// Each result carries exactly one DrawerAudited log whose flag records Confirm versus
        /// Exception. The callback runs before OnFinished, so the manager may launch the next
        /// overlay before this one unsubscribes.
        /// </summary>
        private void SendResults(bool wasConfirmed) {
            List<WcfEventLog> evts = new List<WcfEventLog>() {
                    ToolControlSystem.EventLog.Events.Device.AuditLogBuilder.DrawerAudited(wasConfirmed, mDeviceInfo.EventInfo, null, this.Audit.AuditType)
                };
            mResultsCallback?.Invoke(this.Audit, evts);
            OnFinished();
        }
        private void EditInstanceCommandExecute(object selectedItem) {
            // Only an AuditToolDisplay opens the commit overlay for that tool's Id; any other
            // selection does nothing.
            AuditToolDisplay tool = selectedItem as AuditToolDisplay;
            if(tool == null) return;
            new CommitToolOverlayVM(mDeviceInfo, mDeviceInfo.SessionEmployee, tool.Id, false, true, new ToolControlDevice.Tools.DeviceToolChangeVM(mDeviceInfo)).Launch();
        }

        private bool ToolsViewFilter(object item) {
            return ToolsViewFilter((item as AuditToolDisplay)?.Tool, Audit.AuditType.ToolType, mFilterIdMatches);
        }

        /// <summary>
        /// Closes through HardCancel rather than SendResults, so no DrawerAudited log is built and
        /// the results callback is not invoked.
        /// </summary>
        private void OnRfidHardwareReadyForLogout(bool hasToolChanges) {
            Log.Write(Log.Type.Warning, "Closing audit confirm window due to unexpected door close");
            HardCancel(OverlayFinishTypes.Continue);
        }
        /// <summary>
        /// Reloads matching displays in place instead of replacing them, using one connection for
        /// the whole id list. Ids with no display in the collection are looked up and then skipped.
        /// </summary>
        private void OnToolUpdateEvent(List<int> toolIds) {
            lock(mCollectionLockObject) {
                using(DbConnection dbCon = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString)) {
                    dbCon.Open();
                    ToolDisplayGetter toolGetter = new ToolDisplayGetter(dbCon, mToolDisplayCache, mDeviceInfo.UserDefinedFieldCache);
                    foreach(var toolId in toolIds) {
                        AuditToolDisplay rackToolDisp = this.mToolCollection.FirstOrDefault(t => t.Id == toolId);
                        ToolDisplay toolDisp = toolGetter.GetByPrimaryKey(toolId);
                        if(rackToolDisp != null)
                            rackToolDisp.ReloadToolDisplay(toolDisp);
                    }
                }
            }
            // Refreshed outside the lock so the filter and sort are re-evaluated against the
            // reloaded tool state, letting a tool appear or drop out of view.
            BaseThreadHelper.RefreshOnUIThread(this.ToolsView, true);
        }

    }
}
