/*
 * Runs a locker hub device: it keeps the tool list, colors the compartment doors on screen, drives
 * the physical door LEDs and handles log-in, log-out and hardware init. Hardware init repairs
 * compartments that hold deactivated tools, subscribes to tip-process and operating-mode events
 * and builds two FxLockerVM views. It then triggers the first tool-list pass. Each tool-list
 * change goes through one lazily created Throttler, whose action recolors doors, shows or hides
 * legend items, updates the WaitingForCourier device status and may refresh the LEDs. LED
 * refreshes come from log-in, log-out, tip completion, a return to Normal mode, shutdown and that
 * action. Refreshes are skipped while a tip workflow runs or the mode is not Normal, and are
 * serialized by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ToolControlDevice.Hardware.LockerHub;

using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Tools;

using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

using Common;

using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;

using Database;
using Database.DisplayClasses;
using Database.Getters;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlDevice.StateManagers;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.StateManagers
{
    public class LockerHubStateManager : AbstractDeviceStateManager, ILockerHubStateManager
	{
        /// <summary>
        /// Serializes UpdateDoorLeds(bool), which is called from background tasks, event handlers
        /// and the throttled action, so only one LED command sequence and wait handle is in flight
        /// at a time.
        /// </summary>
        private readonly object mDoorLedLockObject = new();

        /// <summary>
        /// Requires Application.Current to exist and every named brush resource to be defined,
        /// because FindResource throws when a key is missing. Each legend item is built on the same
        /// brush instance that is later applied to doors, so legend colors always match door
        /// colors.
        /// </summary>
        public LockerHubStateManager(IDeviceInfo deviceInfo, bool testMode = false) : base(deviceInfo, testMode)
        {
            mWaitingForCourierColorBrush = (SolidColorBrush)Application.Current.FindResource("StdWaitingForCourierBrush");
            mWaitingForEmployeeColorBrush = (SolidColorBrush)Application.Current.FindResource("StdWaitingForEmployeeBrush");
            mIsAlertedColorBrush = (SolidColorBrush)Application.Current.FindResource("StdAlertBrush");
            mIsIssuedColorBrush = (SolidColorBrush)Application.Current.FindResource("StdWarningBrush");
            mIsManagedOutColorBrush = (SolidColorBrush)Application.Current.FindResource("StdMgdOutBrush");
            mNeedsVerificationColorBrush = (SolidColorBrush)Application.Current.FindResource("StdNeedsVerifyBrush");
            // The empty-inventory brush is built in code as black rather than looked up. Freeze
            // makes it read-only and usable from threads other than the one that created it.
            mEmptyInventoryColorBrush = new SolidColorBrush(Colors.Black);
            mEmptyInventoryColorBrush.Freeze();
            mWaitingForCourierLegendItem = new LegendItem(mWaitingForCourierColorBrush, EnumStrings.ToolStatuses_WaitingForCourier, true);
            mWaitingForEmployeeLegendItem = new LegendItem(mWaitingForEmployeeColorBrush, EnumStrings.ToolStatuses_WaitingForEmployee, true);
            mIsAlertedLegendItem = new LegendItem(mIsAlertedColorBrush, GUIStrings.Alerts, true);
            mIsIssuedLegendItem = new LegendItem(mIsIssuedColorBrush, GUIStrings.Issued, true);
            mIsManagedOutLegendItem = new LegendItem(mIsManagedOutColorBrush, GUIStrings.ManagedToolsOut, true);
            mNeedsVerificationLegendItem = new LegendItem(mNeedsVerificationColorBrush, GUIStrings.VerificationRequired, true);
            mEmptyInventoryLegendItem = new LegendItem(mEmptyInventoryColorBrush, GUIStrings.Empty, true);
        }

        protected override void Setup()
        {
            // The drop-off lambda is evaluated each time the view model calls it, not now, so
            // Hardware may still be null here. The == true comparison turns a null FxSetup or
            // Hardware into false.
            ToolListManager = new LockerHubToolListVM(mDeviceInfo, OnToolListUpdated, () => Hardware?.FxSetup?.HasDropOffCompartments == true);
        }

        #region IDisposable

        /// <summary>
        /// Disposes the tool list view model and the throttler before the base class. Nulling the
        /// throttler field means a repeated Dispose finds null and skips it.
        /// </summary>
        public override void Dispose()
        {
            ToolListManager?.Dispose();
            mToolListUpdateThrottler?.Dispose();
            mToolListUpdateThrottler = null;
            base.Dispose();
        }

        /// <summary>
        /// Undoes the two subscriptions made in OnInitHardwareResultSpecific and releases the
        /// main-screen locker view and LED manager. Both releases use ?. because init may have
        /// failed before creating them.
        /// </summary>
        protected override void DeviceSpecificDispose()
        {
            mDeviceInfo.EventManager.GetEvent<Hardware.LockerHub.Events.TipProcessTransitionEvent>()
                .Unsubscribe(OnTipProcessTransition);
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>()
                .Unsubscribe(OnDeviceOperatingModeChanged);
            FxLocContentVM?.Dispose();
            mDoorLedManager?.Dispose();
        }

        #endregion IDisposable

        /// <summary>
        /// Typed view over the base property. The as cast yields null if the base holds a different
        /// list type, so callers that dereference it assume Setup has run.
        /// </summary>
        public LockerHubToolListVM ToolListManager
        {
            get => base.ToolListManager as LockerHubToolListVM;
            protected set => base.ToolListManager = value;
        }

        public override string LogOutMessage => GUIStrings.LogoutClick;
        protected override SoundFiles DeviceOpenNagSound => SoundFiles.WcfFxOpenNag;

        protected override void OnDeviceLogInCompleted(LogInCompleteData loginResult)
        {
            // Permissions are copied into an array, so the workflow screen works from the
            // permission set as it stood at log-in.
            WcfDropOffDeviceLogInInfo logInInfo = new()
            {
                Employee = mDeviceInfo.CurrentEmployee,
                Configuration = mDeviceInfo.DeviceConfig,
                Permissions = mDeviceInfo.CurrentEmployeePermissionsAtDevice.ToArray()
            };
            // The workflow selection screen receives LogOutCommandExecute as its callback, so
            // logging out from that screen follows the normal log-out path.
            GetCompartmentWorkFlowSelectVM(logInInfo, LogOutCommandExecute).Launch();
            UserInstructions = GUIStrings.SelectOptionPrompt;
            // The LED refresh runs off the calling thread. It does nothing if a tip workflow is
            // already active or the mode is not Normal.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                UpdateDoorLeds);
        }

        /// <summary>
        /// Virtual factory so a derived manager can supply another selection view; the default one
        /// is given the tool list's display cache and the log-out callback.
        /// </summary>
        protected virtual AbstractCompartmentWorkFlowSelectVM GetCompartmentWorkFlowSelectVM(WcfDropOffDeviceLogInInfo loginInfo, Action logOutCallback)
        {
            return new LockerHubCompartmentWorkFlowSelectVM(mDeviceInfo, ToolListManager.ToolDisplayCache, loginInfo, logOutCallback);
        }

        protected override bool SuppressLogInEventsWhileLoggedIn => true;

        /// <summary>
        /// Runs the whole log-out inside a please-wait screen. The hardware log-out reports back
        /// through a callback, which records the result, logs out of the service if one is
        /// connected and then signals the wait handle. The caller's callback always receives the
        /// Idle state and the current UTC time.
        /// </summary>
        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            new PleaseWaitVM(() =>
            {
                // Stays at the enum default if the hardware callback does not arrive before the
                // wait below times out.
                ConditionCodes logOutResult = default;
                using (ManualResetEvent resetEvent = new(false))
                {
                    HardwareInterface.LogOut(false, mLoggedInWithHardwareError, null, new Action<ConditionCodes, object>((result, logOutData) =>
                    {
                        logOutResult = result;
                        try
                        {
                            // A service log-out failure is only logged, so the wait handle is
                            // still signalled and the hardware result is still reported.
                            if (mDeviceInfo.ServiceInterface != null)
                            {
                                Log.Write("Calling logout on service interface");
                                mDeviceInfo.ServiceInterface.LogOut();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                        // The hardware callback can arrive after the 60-second wait has expired
                        // and the using block has disposed the event. Set would then throw, and
                        // the empty catch keeps that from escaping into the hardware layer.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch
                        {
                        }
                    }), false);

                    // 60 * 1000 = 60000 ms. The return value is ignored, so a timeout simply
                    // continues with whatever logOutResult holds at that moment.
                    resetEvent.WaitOne(60 * 1000);
                }
                // LED refresh and image requests start only after the caller has been told the
                // device is Idle, and they run in the background.
                callback?.Invoke(logOutResult, StateManagerStates.Idle, DateTime.UtcNow);

                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                    UpdateDoorLeds);
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
                    () => DeviceToolImageRequestor.RequestMissingToolImages(mDeviceInfo));
            }, GUIStrings.Logout, mDeviceInfo).Launch();
        }

        /// <summary>
        /// Order matters: the database compartments are repaired first, then the event
        /// subscriptions, the LED manager and the main-screen view are created. Device status is
        /// updated after that, and only then is the first tool-list pass triggered, because that
        /// pass needs FxLocContentVM. Any exception is logged, copied into result and published as
        /// a user error, and the method still returns Idle.
        /// </summary>
        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            // Writes the failure into the caller's result object so the caller sees it, then
            // publishes a payload-less error event for the UI.
            void HandleTheUnexpected(ConditionInfo error)
            {
                if (result != null)
                {
                    result.Condition = error.Condition;
                    result.Location = error.Location;
                }
                mDeviceInfo.EventManager.GetEvent<Hardware.LockerHub.Events.LockerHubUserErrorReportedEvent>()
                    .Publish(new object());
            }

            try
            {
                FixCompartmentsWithDeactivatedTools();

                // Both handlers run on a background thread, so everything they call, including
                // UpdateDoorLeds, must tolerate being off the UI thread.
                mDeviceInfo.EventManager.GetEvent<Hardware.LockerHub.Events.TipProcessTransitionEvent>()
                    .Subscribe(OnTipProcessTransition, Common.EventAggregator.Events.ThreadOption.BackgroundThread,
                        true);
                mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>()
                    .Subscribe(OnDeviceOperatingModeChanged, Common.EventAggregator.Events.ThreadOption.BackgroundThread,
                        true);

                // If the hardware interface is not a locker hub, lockerHw is null and the next
                // dereference of it throws. That lands in the general catch below and is reported
                // as a DatabaseError.
                ILockerHubMainHw lockerHw = mDeviceInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;

                // Created before any LED update from the tool-list pass at the end of this method
                // can run.
                mDoorLedManager = new DoorOperations.LedManager(mDeviceInfo);

                // main screen fx locker
                FxLocContentVM = new FxLockerVM(mDeviceInfo, lockerHw.FxSetup?.CompartmentDisplays, false,
                    legendItems: new List<LegendItem>
                    {
                        mIsManagedOutLegendItem, // Management Controlled
                        mIsAlertedLegendItem, // Alerts
                        mIsIssuedLegendItem, // Issued
                        mWaitingForCourierLegendItem, // Waiting for courier
                        mWaitingForEmployeeLegendItem, // Waiting for Tech
                        mNeedsVerificationLegendItem, // Verification Needed
                        mEmptyInventoryLegendItem // Empty Inventory
                    });

                // check for locked state
                bool hasAlertError = result.Condition != ConditionCodes.Success;
                // The hardware-error status is raised with the short display text when init
                // failed, and cleared when it succeeded.
                DeviceStatusHelper.UpdateDeviceStatusState(hasAlertError, ToolStatuses.DeviceHardwareError,
                    mDeviceInfo, mDeviceInfo.Device.ToolId.Value, false, hasAlertError ? result.ShortDisplay : null);

                if (result.Condition == ConditionCodes.Success)
                {
                    // On success the same status is cleared a second time with the final flag set
                    // to true.
                    DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.DeviceHardwareError,
                        mDeviceInfo, mDeviceInfo.Device.ToolId.Value, true);

                    // A successful init on a device that still reports itself unlocked is logged
                    // as an error, and an overlay tells the user that issued tools need
                    // verification.
                    if (!mDeviceInfo.DeviceParameters.Locked)
                    {
                        Log.Write(Log.Type.Error, "Device not properly locked after hardware init.");
                        new MessageOverlayVM(GUIStrings.UnsecuredConditionDetected_IssuedNeedsVerified, mDeviceInfo).Launch();
                    }
                }
                
                // open tip process screen fx locker
                HardwareMonitor = new FxLockerVM(mDeviceInfo, lockerHw.FxSetup?.CompartmentDisplays);
                // Forces the first throttled coloring and status pass now that FxLocContentVM
                // exists.
                OnToolListUpdated(true);
            }
            catch (ToolControlException e)
            {
                Log.Write(e);
                HandleTheUnexpected(e.Condition);
            }
            catch (Exception e)
            {
                Log.Write(e);
                // Any other exception is mapped to a DatabaseError at this method's location.
                HandleTheUnexpected(new ConditionInfo(ConditionCodes.DatabaseError, ConditionLocations.LockerHubStateManager_OnInitializationHardwareResult));
            }
            return StateManagerStates.Idle;
        }

        public override void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions,
            bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            // A hard cast, so a non-locker-hub interface throws InvalidCastException here instead
            // of falling back.
            var hub = (ILockerHubMainHw)HardwareInterface;
            // The locker-hub handler gets the first chance; the base handler runs only when the
            // locker-hub handler returns false.
            if (!InitErrorHandlerLockerHub.HandleHardwareInitError(result, mDeviceInfo, hub, isLogInAttempt,
                resultCallback))
                base.HandleInitializeError(result, additionalConditions, isLogInAttempt, resultCallback);
        }

        protected override void DeviceSpecificShutdownExtraFunctions()
        {
            // Goes through the guarded overload with isShuttingDown false. The all-red branch is
            // therefore taken only if the device status is alerted or unavailable, and nothing
            // happens while a workflow is active or the mode is not Normal.
            UpdateDoorLeds();
        }

        private readonly SolidColorBrush mWaitingForCourierColorBrush;
        private readonly SolidColorBrush mWaitingForEmployeeColorBrush;
        private readonly SolidColorBrush mIsAlertedColorBrush;
        private readonly SolidColorBrush mIsIssuedColorBrush;
        private readonly SolidColorBrush mIsManagedOutColorBrush;
        private readonly SolidColorBrush mNeedsVerificationColorBrush;
        private readonly SolidColorBrush mEmptyInventoryColorBrush;

        private FxLockerVM mFxLocContentVM;

        private string mUserInstructions;
        /// <summary>
        /// Set by tip-process transitions and read by the parameterless UpdateDoorLeds to hold off
        /// LED changes while a tip process is running.
        /// </summary>
        private bool mWorkFlowIsActive;
        private DoorOperations.LedManager mDoorLedManager;

        /// <summary>
        /// Holds the enum default until the first mode-change event arrives, and LED refreshes
        /// compare against Normal.
        /// </summary>
        private DeviceOperatingModes mDeviceOperatingMode;

        /// <summary>
        /// Raises a change notification because the view model is assigned only during hardware
        /// init, after any view has already bound to this property.
        /// </summary>
        public FxLockerVM FxLocContentVM
        {
            get => mFxLocContentVM;
            private set
            {
                mFxLocContentVM = value;
                OnPropertyChanged("FxLocContentVM");
            }
        }
        public string UserInstructions
        {
            get => mUserInstructions;
            set
            {
                mUserInstructions = value;
                OnPropertyChanged("UserInstructions");
            }
        }

        /// <summary>
        /// IsComplete decides whether the transition ends or starts a tip process. The workflow
        /// flag and the auto-logout monitor's drawer state follow that result. The monitor gets
        /// drawer 1 with its second argument true while the process runs and false once it
        /// completes.
        /// </summary>
        private void OnTipProcessTransition(TipProcessTransitions transitionType)
        {
            bool transitionComplete = transitionType.IsComplete();
            mWorkFlowIsActive = !transitionComplete;
            Log.Write($"Tip process {(transitionComplete ? "COMPLETE" : "STARTED")}");
            mAutoLogoutMonitor.DrawerStateChanged(new DrawerStateChangeData(1, !transitionComplete, true, 0));
            if (transitionComplete)
            {
                // LEDs are refreshed only on completion; while the process runs the workflow flag
                // would make the refresh skip anyway.
                UpdateDoorLeds();
            }
        }

        private readonly LegendItem mWaitingForCourierLegendItem;
        private readonly LegendItem mWaitingForEmployeeLegendItem;
        private readonly LegendItem mIsAlertedLegendItem;
        private readonly LegendItem mIsIssuedLegendItem;
        private readonly LegendItem mIsManagedOutLegendItem;
        private readonly LegendItem mNeedsVerificationLegendItem;
        private readonly LegendItem mEmptyInventoryLegendItem;

        private void OnDeviceOperatingModeChanged(DeviceOperatingModes newMode)
        {
            // The mode is stored before the check so the parameterless UpdateDoorLeds sees Normal
            // when called next.
            mDeviceOperatingMode = newMode;
            if (newMode == DeviceOperatingModes.Normal)
            {
                UpdateDoorLeds();
            }  
        }

        /// <summary>
        /// Created on the first tool-list update and reused afterwards, so every update, including
        /// the retry requested from inside its own action, funnels through one throttle.
        /// </summary>
        private Throttler mToolListUpdateThrottler;

        /// <summary>
        /// The throttled action works in three stages. It recolors inventory doors and then
        /// drop-off doors on the main-screen view, showing a legend item only if some door used its
        /// color in this pass. It computes allGood for the WaitingForCourier status and refreshes
        /// LEDs when that status call returns false. The integer 3000 is handed to the Throttler
        /// with the action.
        /// </summary>
        private void OnToolListUpdated(bool listRebuilt)
        {
            if (mToolListUpdateThrottler == null)
            {
                mToolListUpdateThrottler = new Throttler(() =>
                {
                    bool allGood = false;
                    // Without a locker hub interface nothing at all is done: no coloring, no
                    // status update and no LED refresh.
                    if (!(mDeviceInfo?.HardwareLayer?.HardwareInterface is ILockerHubMainHw lockerHw))
                    {
                        return;
                    }
                    List<CompartmentDisplay> displays = lockerHw.FxSetup?.CompartmentDisplays;

                    // update tool locations on the compartment display
                    if (FxLocContentVM != null)
                    {
                        // True when the hub reports no inventory compartments, or when FxSetup is
                        // null.
                        bool hasWorkAreas = lockerHw.FxSetup?.HasInventoryCompartments != true;
                        // Clears every door first, so a door whose tool no longer matches any
                        // state loses its old color instead of keeping it.
                        FxLocContentVM.ClearAllBackgroundColors();
                        // Works on a copied list, so lookups below all see the same inventory
                        // snapshot.
                        List<ToolDisplay> inventoryList = ToolListManager.ToolInventory.ToList();
                        bool isManagedOutOfBox = false;
                        bool isAlertedActive = false;
                        bool isIssuedActive = false;
                        bool hasNeedsVerify = false;
                        bool hasEmptyInventory = false;
                        // Each inventory compartment gets one color, in this precedence: managed
                        // out, then alerted (the tool or any kit descendant), then needs
                        // verification, then issued. A tool in none of these states leaves the
                        // door uncolored, and a compartment with no tool is painted black as
                        // empty.
                        displays?.ForEach(m =>
                        {
                            if (m.Compartment?.Type == CompartmentTypes.FlexHub_Inventory)
                            {
                                if (m.Compartment.ToolID.HasValue)
                                {
                                    // Example: compartment 12 with ToolID 40 matches the inventory
                                    // entry whose Id is 40; if no entry has Id 40, the branch
                                    // below runs.
                                    ToolDisplay tool = inventoryList.FirstOrDefault(t => t?.Id == m.Compartment.ToolID);
                                    if (tool == null) // manual race condition due to refresh timer lag, etc
                                    {
                                        // request refresh
                                        Log.Write($"Request to update compartment #{m.Compartment.CompartmentNumber} with toolID {m.Compartment.ToolID} didn't find a match.  Assuming sync race and requesting refresh");
                                        // The retry goes through the same throttler on a
                                        // background task. The return only leaves this
                                        // compartment's lambda, so ForEach continues with the
                                        // remaining compartments and the rest of the pass still
                                        // runs.
                                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => mToolListUpdateThrottler.RequestAction());
                                        return;
                                    }
                                    if (tool.IsManagedOutOfBox)
                                    {
                                        isManagedOutOfBox = true;
                                        FxLocContentVM.SetDoorBackgroundBrush(m.Module.Address, mIsManagedOutColorBrush);
                                    }
                                    else
                                    {
                                        (bool IsAlerted, bool NeedsVerification) = GetConditionOfDescendantsForDoorCondition(tool);
                                        if (IsAlerted || tool.IsStatusAlerted)
                                        {
                                            isAlertedActive = true;
                                            FxLocContentVM.SetDoorBackgroundBrush(m.Module.Address, mIsAlertedColorBrush);
                                        }
                                        else if (NeedsVerification || tool
                                                     .GetToolStatusDisplay(ToolStatuses.NeedsVerification) != null)
                                        {
                                            hasNeedsVerify = true;
                                            FxLocContentVM.SetDoorBackgroundBrush(m.Module.Address, mNeedsVerificationColorBrush);
                                        }
                                        else if (tool.IsIssued)
                                        {
                                            isIssuedActive = true;
                                            FxLocContentVM.SetDoorBackgroundBrush(m.Module.Address, mIsIssuedColorBrush);
                                        }
                                    }
                                }
                                else
                                {
                                    hasEmptyInventory = true;
                                    FxLocContentVM.SetDoorBackgroundBrush(m.Module.Address, mEmptyInventoryColorBrush);
                                }
                            }
                        });
                        // Each legend item is shown exactly when at least one door used its color
                        // in the loop above.
                        if (isManagedOutOfBox)
                        {
                            mIsManagedOutLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mIsManagedOutLegendItem.IsHidden = true;
                        }

                        if (isAlertedActive)
                        {
                            mIsAlertedLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mIsAlertedLegendItem.IsHidden = true;
                        }
                        
                        if (isIssuedActive)
                        {
                            mIsIssuedLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mIsIssuedLegendItem.IsHidden = true;
                        }

                        if (hasNeedsVerify)
                        {
                            mNeedsVerificationLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mNeedsVerificationLegendItem.IsHidden = true;
                        }

                        bool hasWaitingForCourier = false;
                        bool hasWaitingForEmployee = false;
                        if (displays != null)
                        {
                            if (ToolListManager.ToolsInProcess != null)
                            {
                                // Starts from every drop-off compartment and removes those holding
                                // tools in process, leaving the empty ones.
                                List<CompartmentDisplay> emptyWorkAreaCompartments = displays
                                    .Where(m => m.Compartment?.Type == CompartmentTypes.FlexHub_DropOff)
                                    .ToList();
                                // Tools in process are grouped by compartment, and only the first
                                // entry of each group decides the color. Example: two tools in
                                // compartment 5, the first with a DestEmpId, color door 5 as
                                // waiting for employee even if the second has none.
                                foreach (var cmptGrp in ToolListManager.ToolsInProcess.GroupBy(tip => tip.Item1.Compartment))
                                {
                                    if (cmptGrp.Key != null)
                                    {
                                        // remove work areas holding tools in process, leaving only the empty ones for below
                                        emptyWorkAreaCompartments.RemoveAll(doc => doc.Compartment.CompartmentNumber == cmptGrp.Key.Value);
                                    }
                                    if (cmptGrp.First().Item1.DestEmpId != null)
                                    {
                                        hasWaitingForEmployee = true;
                                        FxLocContentVM.SetDoorBackgroundBrush(cmptGrp.Key.Value, mWaitingForEmployeeColorBrush);
                                    }
                                    else
                                    {
                                        hasWaitingForCourier = true;
                                        FxLocContentVM.SetDoorBackgroundBrush(cmptGrp.Key.Value, mWaitingForCourierColorBrush);
                                    }
                                }

                                // Taken when the hub does have inventory compartments. Any empty
                                // drop-off turns on the empty legend. Only those whose module type
                                // has a database compartment entry are painted black.
                                if (!hasWorkAreas)
                                {
                                    if (emptyWorkAreaCompartments.Any())
                                    {
                                        hasEmptyInventory = true;
                                    }
                                    foreach (CompartmentDisplay cmptDisplay in emptyWorkAreaCompartments)
                                    {
                                        if (cmptDisplay.Module.ItemType.HasDatabaseCompartmentEntry())
                                        {
                                            // if the compartment has a db entry like an inventory
                                            // drawer, color it as empty inventory
                                            FxLocContentVM.SetDoorBackgroundBrush(cmptDisplay.Compartment.CompartmentNumber, mEmptyInventoryColorBrush);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Every drop-off compartment is painted with the alert color in
                                // this case.
                                foreach (CompartmentDisplay m in displays.Where(m => m.Compartment?.Type == CompartmentTypes.FlexHub_DropOff))
                                {
                                    // no tools in process info available, so flag the work areas as alerted as a backup
                                    isAlertedActive = true;
                                    FxLocContentVM.SetDoorBackgroundBrush(m.Module.Address, mIsAlertedColorBrush);
                                }
                            }
                        }
                        if (hasWaitingForCourier)
                        {
                            mWaitingForCourierLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mWaitingForCourierLegendItem.IsHidden = true;
                        }
                        if (hasWaitingForEmployee)
                        {
                            mWaitingForEmployeeLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mWaitingForEmployeeLegendItem.IsHidden = true;
                        }
                        if (hasEmptyInventory)
                        {
                            mEmptyInventoryLegendItem.IsHidden = false;
                        }
                        else
                        {
                            mEmptyInventoryLegendItem.IsHidden = true;
                        }
                        // Runs after every door brush for this pass has been set, so the grouped
                        // selectors reflect the final colors.
                        FxLocContentVM.UpdateGroupedButtonSelectors();
                    }
                    // set all good if there are no work areas with tools in process and
                    // there are no tools in process in any of the provided dispenser types
                    if (ToolListManager.ToolsInProcess != null)
                    {
#pragma warning disable IDE0075 // Simplify conditional expression
                        // True only when at least one delivery candidate exists and every
                        // candidate has a tool in process at its module address. Example: 3
                        // candidates, all with tools in process, gives true. 3 candidates with one
                        // free gives false. With no candidates or null displays the lifted
                        // comparison is false. When ToolsInProcess is null, allGood stays false.
                        allGood =
                            displays?.Count(item => item.IsDeliveryCandidate()) > 0
                            && displays.Count(item => item.IsDeliveryCandidate() && !ToolListManager.ToolsInProcess.Any(tip => tip.Item1.Compartment == item.Module.Address)) == 0;
#pragma warning restore IDE0075 // Simplify conditional expression
                    }

                    // The LEDs are refreshed here only when the status call returns false; when it
                    // returns true the refresh is left to the status-change path, as the comment
                    // below says.
                    if (!DeviceStatusHelper.UpdateDeviceStatusState(allGood, ToolStatuses.WaitingForCourier, mDeviceInfo, mDeviceInfo.Device.ToolId.Value, false))
                    {
                        // don't requery the LEDs if the status actually changed since in the status changed
                        // path the LEDS WILL BE UPDATED.
                        UpdateDoorLeds();
                    }

                }, 3000);             
            }
            // Every call just requests the action; the Throttler decides when the shared action
            // actually runs.
            mToolListUpdateThrottler.RequestAction();
        }

        /// <summary>
        /// Walks a kit's tree depth first and reports whether any descendant is alerted or needs
        /// verification; a non-kit returns (false, false) at once. Managed-out-of-box children are
        /// skipped along with everything below them.
        /// </summary>
        private (bool IsAlerted, bool NeedsVerification) GetConditionOfDescendantsForDoorCondition(ToolDisplay ancestor)
        {
            bool isAlerted = false;
            bool needsVerification = false;

            void GetConditionOfDescendants_Recursive(ToolDisplay parent)
            {
                if (!parent.IsKit)
                {
                    return;
                }
                List<ToolDisplay> children = ToolListManager.ToolInventory.FilterByParent(parent.Id).Where(t => !t.IsManagedOutOfBox).ToList();
                // The flags only ever turn on, so a result found in one branch survives the later
                // branches.
                isAlerted = isAlerted || children.Any(child => child.IsStatusAlerted);

                // Also flag if any tools in the kit need verification
                needsVerification = needsVerification || children.Any(child => child.GetToolStatusDisplay(ToolStatuses.NeedsVerification) != null);
                foreach (ToolDisplay child in children)
                {
                    // Once both flags are set nothing deeper can change the result, so the
                    // remaining children are not visited. Example: if the first child level
                    // already has an alerted tool and one needing verification, no grandchildren
                    // are read.
                    if (isAlerted && needsVerification)
                    {
                        break;
                    }
                    GetConditionOfDescendants_Recursive(child);
                }
            }

            GetConditionOfDescendants_Recursive(ancestor);
            return (IsAlerted: isAlerted, NeedsVerification: needsVerification);
        }

        /// <summary>
        /// Returns at once when there is no door control interface. Under the lock it picks one of
        /// three LED plans, and each passes setEvent as the completion callback. It then waits up
        /// to 5 seconds for that callback before releasing the lock.
        /// </summary>
        public void UpdateDoorLeds(bool isShuttingDown)
        {
            var lockerHw = mDeviceInfo.HardwareLayer?.HardwareInterface as ILockerHubMainHw;
            if (lockerHw?.HardwareLayer.DoorControlInterface == null)
            {
                return;
            }

            lock (mDoorLedLockObject)
            {
                // flag for hubs that have no inventory compartments (all workareas)
                bool hasWorkAreas = lockerHw.FxSetup?.HasInventoryCompartments != true;

                using (ManualResetEvent reset = new ManualResetEvent(false))
                {
                    // The hardware callback may fire after the wait has timed out and the handle
                    // has been disposed. The IsClosed check covers most of that window, and the
                    // catch logs the remaining race without failing.
                    void setEvent()
                    {
                        try
                        {
                            if (!reset.SafeWaitHandle.IsClosed)
                            {
                                reset.Set();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(Log.Type.Error, "Caught exception caused by possible race ... ignoring error and continuing: " + ex.Message);
                        }                    
                    }

                    try
                    {
                        // special case : device shutting down or device locked -> turn on all red and don't bother with selections
                        if (isShuttingDown || (ToolListManager?.DeviceStatus?.IsDeviceStatusAlerted ?? true))
                        {
                            DoorOperations.SetAllLeds(mDeviceInfo, LedStatesDralaNix.RedSlowBlink,
                                LedStatesDralaNix.RedSolid, setEvent);
                        }
                        else if (ToolListManager.CurrentSelectedStats.IsAllGood)
                        {
                            // With everything good and an employee logged in, every LED is turned
                            // off.
                            if (mDeviceInfo.IsEmployeeLoggedIn)
                            {
                                DoorOperations.TurnOffAllLeds(mDeviceInfo, setEvent);
                            }
                            else
                            {
                                // Collects compartment numbers for SetLeds alongside the Off and
                                // GreenSolid state pairs. It adds flex hub compartments holding
                                // managed-out-of-box tools and empty inventory compartments. When
                                // the hub has inventory compartments, every drop-off compartment
                                // is added too.
                                var managedOutOfBoxCompartments = ToolListManager.ToolInventory
                                    .Where(t => t.IsManagedOutOfBox && t.CompartmentInfo != null && WcfCompartment.IsCompartmentNumberFlexHub(t.CompartmentInfo.CompartmentNumber))
                                    .Select(t => t.CompartmentInfo.CompartmentNumber).ToList();
                                // ReSharper disable once MustUseReturnValue
                                managedOutOfBoxCompartments.AddRange(lockerHw.FxSetup.CompartmentDisplays.Where(cd => cd.IsEmptyInventoryCompartment()).Select(cd => cd.Compartment.CompartmentNumber).ToList());
                                if (!hasWorkAreas)
                                {
                                    // ReSharper disable once MustUseReturnValue
                                    managedOutOfBoxCompartments.AddRange(lockerHw.FxSetup.CompartmentDisplays
                                                                                 .Where(cd => cd.Compartment?.Type == CompartmentTypes.FlexHub_DropOff)
                                                                                 .Select(cd => cd.Compartment.CompartmentNumber).ToList());
                                }
                                DoorOperations.SetLeds(mDeviceInfo,
                                                       managedOutOfBoxCompartments, 
                                                       LedStatesDralaNix.Off,
                                                       LedStatesDralaNix.Off,
                                                       setEvent,
                                                       LedStatesDralaNix.GreenSolid,
                                                       LedStatesDralaNix.GreenSolid);
                            }
                        }
                        else
                        {
                            // One amber entry per distinct flex hub compartment holding tools in
                            // process. If ToolsInProcess is null, the ?? fallback gives every
                            // drop-off module a red entry instead.
                            var doorStatesToChange =
                                ToolListManager.ToolsInProcess?.Where(
                                                   tip => WcfCompartment.IsCompartmentNumberFlexHub(tip.Item1
                                                       .Compartment
                                                       .Value))
                                               .Select(tip => tip.Item1.Compartment.Value)
                                               .Distinct()
                                              .Select(
                                                   address => ((int address, LedStatesDralaNix door, LedStatesDralaNix
                                                           handle))(address, LedStatesDralaNix.AmberSlowBlink,
                                                       LedStatesDralaNix.AmberSolid)).ToList()
                                ?? this.Hardware.FxSetup.CompartmentDisplays.Where(cd => cd.Compartment?.Type == CompartmentTypes.FlexHub_DropOff).Select(cd => cd.Module.Address).Select(
                                                           address => (address, LedStatesDralaNix.RedSlowBlink,
                                                               LedStatesDralaNix.RedSolid)).ToList();

                            // Inventory tools in flex hub compartments add their own state from
                            // GetDoorLedState. Entries where both door and handle would be Off are
                            // dropped, and Off is passed for both trailing states.
                            ToolListManager.ToolInventory.ToList().ForEach(tool =>
                            {
                                if (tool.CompartmentInfo != null && WcfCompartment.IsCompartmentNumberFlexHub(tool.CompartmentInfo.CompartmentNumber))
                                {
                                    var newState = GetDoorLedState(tool.CompartmentInfo.CompartmentNumber, tool, false);
                                    if (newState.Item2 != LedStatesDralaNix.Off || newState.Item3 != LedStatesDralaNix.Off)
                                        doorStatesToChange.Add(newState);
                                }
                            });
                            DoorOperations.SetLeds(mDeviceInfo, doorStatesToChange, setEvent,
                                LedStatesDralaNix.Off, LedStatesDralaNix.Off);
                        }

                        // 5 * 1000 = 5000 ms. A timeout is only logged and the lock is then
                        // released, so a slow hardware callback cannot block later refreshes
                        // indefinitely.
                        if (!reset.WaitOne(5 * 1000))
                        {
                            Log.Write(Log.Type.Warning, "Timed out waiting for door LED updates ... proceed anyway");
                        }
                    }
                    finally
                    {
                        reset?.Dispose();
                    }
                }
            }
        }

        /* This method sets state info about the tool related to its compartment.  The drawer level is left to another level as a
         * drawer can have multiple compartments related to it and no single compartment controls the drawer color.
         */
        public (int address, LedStatesDralaNix statusBox, LedStatesDralaNix Handle) GetDoorLedState(
            int compartmentAddress, ToolDisplay tool, bool lightsOnForAllGood)
        {
            // Chooses the status-box and handle states for one tool: alerted and issued, then
            // alerted, then issued, otherwise green or off depending on lightsOnForAllGood.
            // Example: UpdateDoorLeds passes the tool's own compartment number with
            // lightsOnForAllGood false, so a healthy tool yields (n, Off, Off) and is filtered out
            // by its caller. The alert and issued branches return the tool's compartment number;
            // the others return the address passed in.
            if (tool == null)
            {
                return (compartmentAddress, LedStatesDralaNix.Off, LedStatesDralaNix.Off);
            }

            // A managed-out-of-box tool, or one with no compartment info, never lights its
            // compartment.
            if (tool.IsManagedOutOfBox || tool.CompartmentInfo == null)
            {
                return (compartmentAddress, LedStatesDralaNix.Off, LedStatesDralaNix.Off);
            }

            // Put the alert check for descendents here
            (bool isAlerted, bool needsVerification) = GetConditionOfDescendantsForDoorCondition(tool);
            // Using fast blinks for inside lights as those drawers will be covered
            if ((tool.IsStatusAlerted || isAlerted) && tool.IsIssued)
            {
                return (tool.CompartmentInfo.CompartmentNumber, LedStatesDralaNix.AmberSolid,
                    LedStatesDralaNix.RedFastBlink);
            }
            if (tool.IsStatusAlerted || isAlerted)
            {
                return (tool.CompartmentInfo.CompartmentNumber, LedStatesDralaNix.RedSolid,
                    LedStatesDralaNix.RedFastBlink);
            }
            if (tool.IsIssued)
            {
                return (tool.CompartmentInfo.CompartmentNumber, LedStatesDralaNix.AmberSolid,
                    LedStatesDralaNix.AmberSolid);
            }
            return (compartmentAddress, lightsOnForAllGood ? LedStatesDralaNix.GreenSolid : LedStatesDralaNix.Off,
                lightsOnForAllGood
                    ? LedStatesDralaNix.GreenSolid
                    : LedStatesDralaNix.Off);
        }

        /// <summary>
        /// Entry point for event-driven refreshes. It skips the update while a tip workflow is
        /// active or the operating mode is not Normal, and logs why.
        /// </summary>
        private void UpdateDoorLeds()
        {
            if (mWorkFlowIsActive)
            {
                Log.Write("Skipping led update because work flow is active");
                return;
            }

            if (mDeviceOperatingMode != DeviceOperatingModes.Normal)
            {
                Log.Write($"Skipping led update because operating mode is {mDeviceOperatingMode}");
                return;
            }

            UpdateDoorLeds(false);
        }

        /// <summary>
        /// Null when the hardware layer's interface is not a locker hub.
        /// </summary>
        private ILockerHubMainHw Hardware => mDeviceInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;

        /// <summary>
        /// Compartments still pointing at deactivated tools are read, their ToolID is set to null
        /// and the change is written back through CompartmentGuiUpdater. When no such compartments
        /// exist nothing is written.
        /// </summary>
        private void FixCompartmentsWithDeactivatedTools()
        {
            List<WcfCompartment> compartmentsWithDeactivatedTools;
            // The connection is disposed once the query is done; the updater is given the
            // connection string for its own access.
            using (var db = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                db.Open();
                WcfCompartmentGetter cmptGetter = new WcfCompartmentGetter(db);
                compartmentsWithDeactivatedTools = cmptGetter.FilterByContainsDeactivatedTool();
            }
            if (compartmentsWithDeactivatedTools.Count > 0)
            {
                Log.Write(Log.Type.Error, $"Attempting to correct {compartmentsWithDeactivatedTools.Count} compartments containing deactivated tools");
                compartmentsWithDeactivatedTools.ForEach(cnf => cnf.ToolID = null);
                new CompartmentGuiUpdater(compartmentsWithDeactivatedTools.Select(cnf => new WcfCompartmentUpdate(cnf, false)).ToList(), mDeviceInfo.EventInfo)
                    .Execute(-1, mDeviceInfo.EventManager, mDeviceInfo.DbConnectionString);
                Log.Write("Completed compartment fixup");
            }
        }

        /// <summary>
        /// Explicit implementation that exposes the base class value through the interface.
        /// </summary>
        bool ILockerHubStateManager.IsConnectedToService => base.IsConnectedToService;

        /// <summary>
        /// Explicit implementation that exposes the base MenuCommand through the interface.
        /// </summary>
        ICommand ILockerHubStateManager.MenuCommand => MenuCommand;
    }
}
