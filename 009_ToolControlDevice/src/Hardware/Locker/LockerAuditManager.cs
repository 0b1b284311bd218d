/*
 * Runs a locker's audits in order, one confirmation overlay at a time, and completes them when the
 * RFID hardware reports it is ready for logout. BeginDeviceSpecificAudit loads a queue and a full
 * list, then calls ProcessAuditQueue, which dequeues an audit and launches its overlay. The
 * overlay's callback stores its logs and calls ProcessAuditQueue again. Once the queue is empty
 * the run is marked complete and the user is asked to close the door. On ready-for-logout, a
 * completed run with no tool updates saves all logs and reports success; otherwise the user is
 * told why and badge scans are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using GuiShared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared.Device.Hardware;
using ToolControlSystem.DisplayClasses;
using ToolControlDevice.Audit;
using static ToolControlDevice.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Locker {
    class LockerAuditManager : AbstractAuditManager {
        /// <summary>
        /// Guards the queue, the completed flag and the current overlay reference across the door
        /// status, RFID and overlay callbacks.
        /// </summary>
        private readonly object mAuditQueueCompleteLock = new object();
        private readonly AbstractToolDisplayListVM mToolListManager;

        private Queue<AuditScreenObject> mAuditQueue;
        /// <summary>
        /// Keeps every audit of the run after the queue has drained, so their event logs can be
        /// saved together.
        /// </summary>
        private List<AuditScreenObject> mAudits;
        /// <summary>
        /// Becomes true once the queue is found empty after the last overlay returns.
        /// </summary>
        private volatile bool mAuditQueueCompleted;
        /// <summary>
        /// The last door state seen; it decides whether the close-door prompt is spoken or only
        /// shown.
        /// </summary>
        private DoorStatusData mDoorStateData;
        private AuditLockerConfirmOverlayVM mCurrentConfirmation;

        public LockerAuditManager(IDeviceInfo deviceInfo, Action onAuditCompleted)
            : base(deviceInfo, onAuditCompleted) {

            mToolListManager = mDeviceInfo?.HardwareLayer?.ToolListManager as AbstractToolDisplayListVM;
            // Each overlay's tool set comes from this tool list, so construction fails early
            // without it.
            if(mToolListManager == null)
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ToolListUnavailable, ConditionLocations.LockerAudit_Ctor, "Tool List Manager"));

            mDeviceInfo.EventManager.GetEvent<RfidHardwareReadyForLogout>().Subscribe(OnRfidHardwareReadyForLogout, ThreadOption.UIThread, true);
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Subscribe(OnToolUpdated, ThreadOption.UIThread, true);


            ILockerHAL hal = ((mDeviceInfo.HardwareLayer.HardwareInterface as LockerHardware).HardwareLayer);
            // Without a door status interface, door updates never auto-confirm an overlay.
            if(hal.DoorStatusInterface != null)
                hal.DoorStatusInterface.DoorStatusUpdated += this.OnDoorStatusUpdatedEvent;
        }

        public override void Dispose() {
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.ToolUpdateEvent>().Unsubscribe(OnToolUpdated);
            mDeviceInfo.EventManager.GetEvent<RfidHardwareReadyForLogout>().Unsubscribe(OnRfidHardwareReadyForLogout);

            ILockerHAL hal = ((mDeviceInfo.HardwareLayer.HardwareInterface as LockerHardware).HardwareLayer);
            if(hal.DoorStatusInterface != null)
                hal.DoorStatusInterface.DoorStatusUpdated -= this.OnDoorStatusUpdatedEvent;

            base.Dispose();
        }

        private void OnRfidHardwareReadyForLogout(bool hadToolUpdates) {
            // Audit restart is switched off on every call, whatever the outcome.
            this.EnableAuditRestart = false;
            lock(mAuditQueueCompleteLock) {
                // Success needs both a finished queue and no tool changes. If the queue is done
                // but hadToolUpdates is true, the last branch runs.
                if(mAuditQueueCompleted && hadToolUpdates == false) {
                    this.ShowUserDirections = false;
                    mDeviceInfo.SaveEventLogsToDatabase(mAudits.SelectMany(x => x.Eventlogs).ToList());
                    base.OnDeviceSpecificAuditSuccess();
                } else if(!mAuditQueueCompleted) {
                    this.UserDirectionsSetAndSpeak(GUIStrings.AuditDoorClosedTooEarly + "\n" + GUIStrings.PressCancelToExit);
                    mIgnoreBadgeScans = true;
                    this.ShowUserDirections = true;
                } else {
                    this.UserDirectionsSetAndSpeak(GUIStrings.AuditToolsIssuedOrReturned + "\n" + GUIStrings.PressCancelToExit);
                    mIgnoreBadgeScans = true;
                    this.ShowUserDirections = true;
                }
            }
        }
        private void OnToolUpdated(List<int> toolIds) {
        }
        private void OnDoorStatusUpdatedEvent(DoorStatusData doorData) {
            mDoorStateData = doorData;
            lock(mAuditQueueCompleteLock) {
                // A null queue, before any audit has begun, does not compare equal to 0. The count
                // is already 0 while the last overlay is open, because that audit was dequeued
                // before launch.
                if(mAuditQueue?.Count() == 0) {
                    // Any door status update, open or closed, confirms that last overlay when its
                    // audit type assumes confirmation here. Once the overlay returns,
                    // mCurrentConfirmation is null and nothing fires.
                    if(mCurrentConfirmation?.Audit.AuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType) == true)
                        mCurrentConfirmation.ConfirmCommand.Execute(null);
                }
            }
        }


        protected override void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder) {
            lock(mAuditQueueCompleteLock) {
                // A fresh queue and list plus a reset flag let a restarted audit start over.
                mAuditQueue = new Queue<AuditScreenObject>(auditsInExecutionOrder);
                mAudits = auditsInExecutionOrder.ToList();
                mAuditQueueCompleted = false;
            }
            mDeviceInfo.EventManager.GetEvent<AuditStateUpdateEvent>().Publish(new AbstractAuditManager.AuditStateUpdate(false));
            ProcessAuditQueue();
        }
        private void ProcessAuditQueue() {
            if(mAuditQueue.Count > 0) {
                AuditScreenObject currentAudit = mAuditQueue.Dequeue();
                Log.Write($"Prompting user to confirm for: {currentAudit.AuditType.LogInfo()}");
                // Clears logs from an earlier run of the same audit object so a restart does not
                // duplicate them.
                currentAudit.Eventlogs.Clear();
                // Every tool in the list is wrapped for this audit type, and the overlay's filter
                // chooses what shows. The last flag is true when the queue is empty after this
                // dequeue, such as for the third of three audits.
                mCurrentConfirmation = new AuditLockerConfirmOverlayVM(currentAudit, mToolListManager.Tools.Select(t => new AuditToolDisplay(t, currentAudit.AuditType)), mDeviceInfo, OnConfirmEventReturned, mAuditQueue.Count == 0);
                mCurrentConfirmation.Launch();
            } else {
                Log.Write("Audit queue complete, prompting user to close door to complete audit");

                lock(mAuditQueueCompleteLock) {
                    mAuditQueueCompleted = true;
                }
                mDeviceInfo.EventManager.GetEvent<AuditStateUpdateEvent>().Publish(new AbstractAuditManager.AuditStateUpdate(true));
                // If the door is already closed, the prompt is shown but not spoken.
                if(mDoorStateData?.IsClosed == true)
                    this.UserDirections = GUIStrings.CloseDoorToScan;
                else
                    this.UserDirectionsSetAndSpeak(GUIStrings.CloseDoorToScan);

                this.EnableAuditRestart = true;
                this.ShowUserDirections = true;
            }
        }
        private void OnConfirmEventReturned(AuditScreenObject audit, List<WcfEventLog> evts) {
            lock(mAuditQueueCompleteLock) {
                // Logs are appended and the reference cleared under the lock; the next overlay is
                // launched outside it.
                if(evts != null && evts.Count > 0)
                    audit.Eventlogs.AddRange(evts);
                mCurrentConfirmation = null;
            }
            this.ProcessAuditQueue();
        }
    }
}
