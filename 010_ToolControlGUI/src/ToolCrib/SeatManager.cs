/*
 * Runs an attendant-staffed seat overlay. The constructor records the attendant and device
 * location in the shared event info, loads the config applied to that location, and starts
 * listening for badge scans. A scan by a permitted employee, made while the signature pad is
 * connected, stops the listening and starts a work location selection. That selection's callback
 * opens an employee session and fills the employee and location cards. When the session ends, by
 * commit or by discard, the cards are reset and scanning resumes. Dispose undoes what the
 * constructor registered.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.Device.Employees;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Employees;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlReports;

namespace ToolControlGUI.ToolCrib
{
    public class SeatManager : AbstractOverlayVM, IDisposable
    {
        /// <summary>
        /// Loaded once in the constructor for the device location, then passed to the badge check,
        /// the signature pad check and each session manager.
        /// </summary>
        private readonly WcfConfig mConfig;
        private BaseEmployeeSessionManager mEmployeeSessionManager;
        public override int Padding => 10;
        public BaseEmployeeSessionManager EmployeeSessionManager
        {
            get => mEmployeeSessionManager;
            set
            {
                mEmployeeSessionManager = value;
                OnPropertyChanged("EmployeeSessionManager");
            }
        }

        public WidgetManagerVM WidgetManager { get; }
        public EmployeeIdCardVM SessionEmployeeIdCardVM { get; }
        public EmployeeIdCardVM CurrentEmployeeIdCardVM { get; }
        public WorkLocationIdCardVM LocationIdCardVM { get; }
        /// <summary>
        /// True while a session exists, which makes OnFinished prompt rather than close.
        /// </summary>
        public override bool IsChanged => mEmployeeSessionManager != null;
        public EventLogInfo EventInfo => Info.EventInfo;
        public ICommand CancelCommand { get; }
        public ICommand EmployeeRequestLogoutCommand { get; }

        public SeatManager(IDisplayManagerInfo info, int deviceLocationId) : base(info)
        {
            Info.EventInfo.CurrentEmployeeId = Info.CurrentEmployee.Id;
            // Must be set before the config lookup below, which reads DeviceLocationId back from
            // the event info.
            Info.EventInfo.DeviceLocationId = deviceLocationId;
            using( var con = DalFactory.GetDbConnection(Info.DbConnectionString) )
            {
                con.Open();
                Info.EventInfo.DeviceParentLocationId = new Database.Update.LocationTreeDb(con).GetAdminAncestorId(deviceLocationId);
                mConfig = new WcfConfigGetter(con).GetAppliedConfigForLocationId(Info.EventInfo.DeviceLocationId);
            }
            // Paired with AttendantComplete in Dispose.
            SeatAccessRequestor.AttendantLoginRequest(Info);
            WidgetManager = new WidgetManagerVM(info, new DashboardWidgetFactory(info), deviceLocationId)
            {
                IsSelected = true
            };
            CurrentEmployeeIdCardVM = new EmployeeIdCardVM(Info, Application.Current.FindResource("Attendant_Image") as BitmapImage);
            CurrentEmployeeIdCardVM.ChangeSelectionId(Info.CurrentEmployee.Id);
            SessionEmployeeIdCardVM = new EmployeeIdCardVM(Info, null);
            LocationIdCardVM = new WorkLocationIdCardVM(Info);

            // Enabled only while a session exists. Executing commits that session, whose manager
            // was built with OnEmployeeSessionDone as its completion callback.
            EmployeeRequestLogoutCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AttendantLogoutHandlerFactory, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => mEmployeeSessionManager != null,
                ExecuteDelegate = x =>
                {
                    mEmployeeSessionManager?.CommitCommand.Execute(null);
                }
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AttendantCancelHandlerFactory, HandlerType.DisplayOverlay, true)
            {
                ExecuteDelegate = x => OnFinished(),
                CanExecuteDelegate = x => true
            };
            
            // Scans arrive on a background thread. This subscription is dropped while a selection
            // is in progress and restored when it ends or fails.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.BackgroundThread, true);
            // Asks for scans to be delivered; Dispose publishes false to stop them.
            Info.EventManager.GetEvent<UserScanRequestEvent>().Publish(true);
        }
        public void Dispose()
        {
            SeatAccessRequestor.AttendantComplete(Info);
            WidgetManager.Dispose();
            LocationIdCardVM.Dispose();
            SessionEmployeeIdCardVM.Dispose();
            CurrentEmployeeIdCardVM.Dispose();
            // Cleared after the child view models are disposed, so the event info is reset only
            // once nothing here still uses it.
            Info.EventInfo.Clear();
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
            Info.EventManager.GetEvent<UserScanRequestEvent>().Publish(false);
        }
        protected override void OnFinished()
        {
            Log.Write("User input");
            // With an active session the overlay stays open until the user answers the save
            // prompt.
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to confirm close");
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, OnDiscardChangesDialogResult).Launch();
            }
            else
            {
                Dispose();
                base.OnFinished();
            }
        }
        protected void OnDiscardChangesDialogResult(bool discardChanges)
        {
            Log.Write($"User response to discard: {discardChanges}");
            if (discardChanges)
            {
                // Discarding ends the session with a null signature but leaves the overlay open.
                // IsChanged is then false, so a second close disposes it.
                OnEmployeeSessionDone(null);
            }
        }

        private void OnUserScanEvent(UserScanData scan)
        {
            // Blank scans are ignored. So is any scan while a session is active, which keeps at
            // most one session at a time.
            if (string.IsNullOrWhiteSpace(scan.ScanValue) || mEmployeeSessionManager != null)
            {
                return;
            }                
            Info.ErrorHandlerFactory.Get(() =>
            {
                // The out employee can be set even when the permission check fails. A null
                // employee means the badge matched no one, and the scan is dropped silently.
                var perm = BadgeScanHelpers.BadgePermissionCheck(Info, mConfig, scan, Info.EventInfo.DeviceLocationId, Permissions.ScanEmployeesTraine, out WcfEmployee emp);

                if (emp != null)
                {
                    if (Info.IsOverlayShowing(this))
                    {
                        // While Info reports an overlay showing, the scan only plays an attention
                        // sound and changes nothing.
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Attention));
                    }
                    else if (perm && TopazSignaturePadHelper.CheckConnection(Info, mConfig))
                    {
                        // Unsubscribing first stops further scans from starting a second
                        // selection. Each path of OnWorkLocationSelectComplete either starts a
                        // session or resubscribes.
                        Info.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanEvent);
                        WidgetManager.IsSelected = false;
                        _ = new WorkLocationSelectManager(Info, Info.EventInfo.DeviceLocationId, emp, Info.EventInfo.DeviceParentLocationId, OnWorkLocationSelectComplete, true);
                    }
                    else
                    {
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.attendant_denied));
                    }
                }
            }, ConditionLocations.AttendantScanUserHandlerFactory).Invoke();
        }

        private void OnWorkLocationSelectComplete(WcfEmployee employee, int? workLocationParentId, WcfLocation workLocation, WcfLocationGeneric locationGeneric, string workOrder)
        {
            if (employee != null)
            {
                Info.ErrorHandlerFactory.Get(() =>
                {
                    //By this point, the employee attempting to attend the seat must have been confirmed
                    //  (for training, fingerprint scan proves identity)
                    //  (for regular cribs, the completion of process w/ topaz signature is proof of atendance confirmation)

                    try
                    {
                        Info.EventInfo.StartSession(workLocationParentId, workLocation, locationGeneric, workOrder);
                        // A missing work location maps to -1, the same value used when the card is
                        // reset.
                        LocationIdCardVM.ChangeSelection(workLocation?.Id ?? -1, locationGeneric?.Id, workOrder);
                        SeatAccessRequestor.SeatSessionStart(Info, employee.Id);
                        SessionEmployeeIdCardVM.ChangeSelectionId(employee.Id);
                        // The property setter raises the change notice that IsChanged and the
                        // logout command's CanExecute depend on.
                        EmployeeSessionManager = new BaseEmployeeSessionManager(Info, OnEmployeeSessionDone, employee, Info.EventInfo.DeviceLocationId, mConfig);
                        OnPropertyChanged("EventInfo");
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.attendant, $"{employee.FirstName} {employee.LastName}"));
                    }
                    catch (Exception)
                    {
                        // Restores scan listening and widget selection, then rethrows so the
                        // handler from AttendantClearedHandlerFactory deals with the failure.
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
                        Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.BackgroundThread, true);
                        WidgetManager.IsSelected = true;
                        throw;
                    }
                }, ConditionLocations.AttendantClearedHandlerFactory).Invoke();
            }
            else
            {
                // A null employee from the selection opens no session. It plays the error sound
                // and restores scanning as the catch block does.
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
                Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.BackgroundThread, true);
                WidgetManager.IsSelected = true;
            }
        }

        private void OnEmployeeSessionDone(string sigString)
        {
            // sigString is null when reached through the discard prompt.
            SeatAccessRequestor.SeatSessionComplete(Info, sigString);
            // Both callers reach here only while a session exists: the discard path requires
            // IsChanged, and the session manager is the other caller.
            EmployeeSessionManager.Dispose();
            EmployeeSessionManager = null;
            Info.EventInfo.EndSession();
            LocationIdCardVM.ChangeSelection(-1, null, null);
            SessionEmployeeIdCardVM.ChangeSelectionId(-1);
            OnPropertyChanged("EventInfo");
            // Resumes listening so the next badge scan can start a new session.
            Info.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanEvent, ThreadOption.BackgroundThread, true);
            WidgetManager.IsSelected = true;
        }
    }

}
