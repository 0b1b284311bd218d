/*
 * Runs audits on a locker hub one compartment at a time. The constructor subscribes to door
 * selections on the locker view model, and Dispose removes that subscription. OnAuditsSelected
 * counts the compartments needing audit and asks for confirmation. On its first entry,
 * BeginDeviceSpecificAudit builds a queue sorted by compartment number. ProcessAuditQueue then
 * launches one audit screen per queued compartment and passes itself as the continuation. When the
 * queue is empty, event logs are saved and door selection is re-enabled, so picking a door queues
 * that compartment and starts another pass. Queue, audit list, match checker and first-entry flag
 * are shared state across these steps.
 */
using Database;
using GuiShared;
using GuiShared.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolControlDevice.Audit;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Hardware.LockerHub.Audit.CompartmentAuditMatchChecker;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    class LockerHubAuditManager : AbstractAuditManager
    {
        public LockerHubAuditManager(IDeviceInfo deviceInfo, System.Action onAuditComplete) : base(deviceInfo, onAuditComplete)
        {
            // Requires HardwareLayer to be a LockerHubStateManager; any other type makes the cast
            // null and the property access throws.
            FxLocContentVM = (mDeviceInfo.HardwareLayer as LockerHubStateManager).FxLocContentVM;
            // Dispose must remove this handler, otherwise the view model keeps calling into a
            // disposed manager.
            FxLocContentVM.DoorSelectedEvent += OnIndividualCompartmentSelected;
        }

        public override void Dispose()
        {
            FxLocContentVM.DoorSelectedEvent -= OnIndividualCompartmentSelected;
            base.Dispose();
        }

        bool mIndividualCompartmentSelectsEnabled;
        /// <summary>
        /// Raises a property-change notification so anything bound to this flag sees updates made
        /// from the audit flow.
        /// </summary>
        public bool IndividualCompartmentSelectsEnabled
        {
            get => mIndividualCompartmentSelectsEnabled;
            set
            {
                mIndividualCompartmentSelectsEnabled = value;
                OnPropertyChanged(nameof(IndividualCompartmentSelectsEnabled));
            }
        }

        protected override void OnAuditsSelected()
        {
            // Counting also sets mToolAuditMatchChecker and mAuditsInExecutionOrder as side
            // effects. BeginDeviceSpecificAudit later queries the database again rather than
            // reusing this result.
            int auditCount = GetCompartmentsNeedingAudit(GetSelectedAuditsInExecutionOrder()).Count;
            string message = string.Format(GUIStrings.CompartmentAuditCount, auditCount);
            string yesButtonText = GUIStrings.Continue;
            string noButtonText = GUIStrings.Cancel;
            new DialogOverlayVM(message, Info, (r) => 
            {
                // The base flow continues only on Continue; Cancel does nothing further here.
                if (r)
                    base.OnAuditsSelected();
            }, yesButtonText, noButtonText).Launch();
        }

        public FxLockerVM FxLocContentVM { get; }
        ToolAuditMatchChecker mToolAuditMatchChecker;
        List<AuditScreenObject> mAuditsInExecutionOrder;
        Queue<WcfCompartment> mCompartmentAuditQueue;
        bool mIsFirstEntryForAudit = true;
        /// <summary>
        /// Builds a new match checker from the selected audit types and stores the ordered audits
        /// for later steps. It loads every compartment and compartment event, takes a snapshot of
        /// the current tool inventory, and leaves the matching to CompartmentAuditMatchChecker.
        /// </summary>
        private List<WcfCompartment> GetCompartmentsNeedingAudit(List<AuditScreenObject> auditsInExecutionOrder)
        {
            List<WcfAuditType> selectedAudits = auditsInExecutionOrder.Select(a => a.AuditType).ToList();

            mToolAuditMatchChecker = new ToolAuditMatchChecker(mDeviceInfo, selectedAudits);
            mAuditsInExecutionOrder = auditsInExecutionOrder;
            List<WcfCompartmentEvent> compartmentEvents;
            List<WcfCompartment> compartments;
            using (var connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                connection.Open();
                compartmentEvents = new Database.Getters.WcfCompartmentEventGetter(connection).GetAll();
                compartments = new Database.Getters.WcfCompartmentGetter(connection).GetAll();
            }
            var deviceStateManager = mDeviceInfo.HardwareLayer as LockerHubStateManager;
            return ToolControlDevice.Hardware.LockerHub.Audit.CompartmentAuditMatchChecker.GetCompartmentsNeedingAudit(compartments,
                                                        compartmentEvents,
                                                        deviceStateManager.ToolListManager.ToolInventory.ToList(),
                                                        selectedAudits,
                                                        mToolAuditMatchChecker);
        }

        protected override void BeginDeviceSpecificAudit(List<AuditScreenObject> auditsInExecutionOrder)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceSpecificBeginAudit, mDeviceInfo, () =>
            {
                // The queue is built only once. Later entries, such as after a door selection,
                // reuse the existing queue, which by then already holds the selected compartment.
                if (mIsFirstEntryForAudit)
                {
                    mIsFirstEntryForAudit = false;
                    List<WcfCompartment> compartmentsToAudit = GetCompartmentsNeedingAudit(auditsInExecutionOrder);
                    // The queue is ordered by ascending compartment number, so compartments 7, 2
                    // and 5 are audited as 2, 5, 7.
                    mCompartmentAuditQueue = new Queue<WcfCompartment>(compartmentsToAudit.OrderBy(cd => cd.CompartmentNumber));
                    if (compartmentsToAudit.Count == 0)
                    {
                        // With nothing to audit, the message is shown first.
                        // ProcessAuditQueue(true) then finds the queue empty and goes straight to
                        // completion.
                        new MessageOverlayVM(GUIStrings.SelectedAuditHasNoCompartments, mDeviceInfo,
                            () => ProcessAuditQueue(true)).Launch();
                    }
                    else
                    {
                        ProcessAuditQueue(true);
                    }
                }
                else
                {
                    ProcessAuditQueue(true);
                }
            },
                () => Close(false));
        }

        /// <summary>
        /// Serves as the continuation for each SingleCompartmentAuditVM. True moves to the next
        /// compartment; false closes the whole audit.
        /// </summary>
        void ProcessAuditQueue(bool continueProcessing)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubSingleCompartmentAudit, mDeviceInfo, () =>
            {
                if (continueProcessing)
                {
                    if (mCompartmentAuditQueue.Count == 0)
                    {
                        OnAuditQueueSuccessfullyCompleted();
                    }
                    else
                    {
                        // Dequeue removes the compartment before its screen launches, so the
                        // continuation resumes with the next one.
                        new SingleCompartmentAuditVM(mDeviceInfo, mCompartmentAuditQueue.Dequeue(), mAuditsInExecutionOrder, mToolAuditMatchChecker, ProcessAuditQueue).Launch();
                    }
                }
                else
                {
                    Close(false);
                }
            },
                () => Close(false));

        }

        void OnAuditQueueSuccessfullyCompleted()
        {
            // Logs from all audits are saved in one batch and then cleared, so a later pass does
            // not save them again.
            mDeviceInfo.SaveEventLogsToDatabase(mAuditsInExecutionOrder.SelectMany(x => x.Eventlogs).ToList());
            mAuditsInExecutionOrder.ForEach(a => a.Eventlogs.Clear());
            FxLocContentVM.SelectionEnabled = true;
            IndividualCompartmentSelectsEnabled = true;
            var hardwareLayer = mDeviceInfo.HardwareLayer as LockerHubStateManager;
            hardwareLayer.UpdateDoorLeds(false);
            OnDeviceSpecificAuditSuccess();
        }

        void OnIndividualCompartmentSelected(int selectedDoorAddress)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentSelected, mDeviceInfo, () =>
            {
                // Door selections are ignored until the queue has completed. The flag is cleared
                // again after one pick, so each pass queues at most one compartment.
                if (IndividualCompartmentSelectsEnabled)
                {
                    // Matches the door address against CompartmentNumber. A null FxSetup, or no
                    // matching display, leaves the selection ignored.
                    var compartmentDisplay = (mDeviceInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw).FxSetup?.CompartmentDisplays.FirstOrDefault(cd => cd.Compartment != null && cd.Compartment.CompartmentNumber == selectedDoorAddress);
                    if (compartmentDisplay?.Compartment != null)
                    {
                        IndividualCompartmentSelectsEnabled = false;
                        mCompartmentAuditQueue.Enqueue(compartmentDisplay.Compartment);
                        CallBeginDeviceAudit();
                    }
                }
            });

        }
    }
}
