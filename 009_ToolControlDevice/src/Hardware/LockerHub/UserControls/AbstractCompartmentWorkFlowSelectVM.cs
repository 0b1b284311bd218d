/*
 * Drives a locker hub's workflow-selection screen: it exposes one command per workflow and routes
 * barcode scans of tools, tool process histories and compartments into the matching workflow. Each
 * workflow start goes through LaunchWorkFlow, which sets mIsWorkflowActive under mWorkFlowLock so
 * only one workflow runs at a time. The flag is cleared by a completing tip-process transition, or
 * by the selection dialogs that set it themselves. Every CanExecute predicate funnels into
 * WorkFlowCanStart, which combines that flag, an employee permission and hardware login support.
 * Activate must run before scans and transitions are handled, and OnFinished removes those
 * subscriptions. Derived classes supply the return, issue, verification and restock state
 * managers, and may enable restock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Audit;
using ToolControlDevice.Hardware.LockerHub.Delivery;
using ToolControlDevice.Hardware.LockerHub.DeletePersonalTools;
using ToolControlDevice.Hardware.LockerHub.DropOff;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlDevice.Hardware.LockerHub.ToolReceive;
using ToolControlDevice.Hardware.LockerHub.Pickup;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.LockerHub;
using ToolControlGUI;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.Selectors;
using Common;
using System.Linq;
using System.Windows;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlDevice.StateManagers;
using ToolControlDevice.Tools;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.TrackingBags;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.InProcess;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    /// <summary>
    /// Presents the work flow options to the user
    /// </summary>
    public abstract class AbstractCompartmentWorkFlowSelectVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Tool display cache passed unchanged to the state managers and view models this class
        /// creates.
        /// </summary>
        private readonly ToolDisplayCache mCache;
        /// <summary>
        /// Login data of the employee who opened this screen. Its employee id drives the receive
        /// check, and it is passed to the drop-off and pickup managers.
        /// </summary>
        protected readonly WcfDropOffDeviceLogInInfo mCurrentLoggedInInfo;
        /// <summary>
        /// Invoked by LogOutInternal, both for the logout command and for a Logout tip-process
        /// transition.
        /// </summary>
        private readonly Action mLogOutCallback;
        /// <summary>
        /// Backing value for UserInstructions. It is only returned while the hardware supports
        /// login.
        /// </summary>
        private string mUserInstructions;
        /// <summary>
        /// Read once from the location tree in the constructor. It gates both ShowDropOffForOthers
        /// and ShowReturnForOthers.
        /// </summary>
        private readonly bool mHasDropOffForOthersPermissions;
        /// <summary>
        /// Backing value for HasToolsForReceive. It is recomputed on construction and after each
        /// completed workflow.
        /// </summary>
        private bool mHasToolsForReceive;
        /// <summary>
        /// True while a workflow, or a selection dialog that holds the flag, is open. It is set and
        /// cleared under mWorkFlowLock and checked by the CanExecute paths and by scan handling, so
        /// a second workflow cannot start.
        /// </summary>
        private bool mIsWorkflowActive;
        /// <summary>
        /// Overlay opened by the most recent tool process history scan. It is closed when another
        /// history scan arrives or a workflow launches.
        /// </summary>
        private StandardOverlayVM mCurrentToolProcessHistoryOverlay;

        /// <summary>
        /// Serialises scan handling, so scans arriving on background threads are processed one
        /// after another.
        /// </summary>
        private readonly object mScanProcessLock = new();
        /// <summary>
        /// Guards the check-and-set of mIsWorkflowActive, so two callers cannot both claim the
        /// flag.
        /// </summary>
        private readonly object mWorkFlowLock = new();

        /// <summary/>
        protected AbstractCompartmentWorkFlowSelectVM(IDeviceInfo info, ToolDisplayCache cache, WcfDropOffDeviceLogInInfo loggedInInfo, Action logOutCallback) :
            base(LocalizedText.GUIStrings.SelectWorkFlow, info, HelpMenuKey.Undefined)
        {
            // Set first because every later step of the constructor reads permissions, the
            // connection string or the error handler factory from it.
            TheDeviceInfo = info;
            mCache = cache;
            mCurrentLoggedInInfo = loggedInInfo;
            mLogOutCallback = logOutCallback;
            // Permissions are indexed by casting the Permissions value to int. The courier flag is
            // captured once here and does not follow later permission changes.
            HasCourierPermissions = TheDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.CourierModeAllowed];
            // One connection serves both the permission lookup and the compartment query, and it
            // is disposed at the end of the block.
            using (var conn = DalFactory.GetDbConnection(TheDeviceInfo.DbConnectionString))
            {
                conn.Open();
                // Drop-off-for-others is checked through the location tree for the logged-in
                // employee, not through the device permission array used elsewhere.
                mHasDropOffForOthersPermissions = new LocationTreeDb(conn).PermissionCheck(mCurrentLoggedInInfo.Employee.Id, Permissions.DropOffForOthers);
                var compartments = new WcfCompartmentGetter(conn).GetAll();
                // A compartment type that supports tools in process makes drop-off available. For
                // example, a hub with only inventory compartments gets false here, which hides
                // courier drop-off and disables bag reload and the bag editor.
                HasDropOffCompartments = compartments.Any(c => c.Type.SupportsToolsInProcess());

                // HasInventoryCompartments and SupportsAudit use the same predicate, so both are
                // true exactly when at least one compartment supports tool inventory. An empty
                // compartment list makes both flags false, and HasDropOffCompartments false as
                // well.
                HasInventoryCompartments = compartments.Any(c => c.Type.SupportsToolInventory());
                SupportsAudit = compartments.Any(c => c.Type.SupportsToolInventory());

                // Bag workflows are tied to the presence of drop-off compartments rather than to a
                // separate setting.
                SupportsDropOffBags = HasDropOffCompartments;
            }
            // Computed after the connection block. It needs HardwareLayer to be a
            // LockerHubStateManager; otherwise it logs an error and yields false.
            HasToolsForReceive = CheckHasToolsForReceive();
            // Each command pairs a CanExecute predicate with an Execute method. The error handler
            // factory and a condition location are passed to AdvancedCommand, and errors are
            // handled as a background display overlay.
            DropOffToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)555, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => DropOffToolsCommandCanExecute(),
                ExecuteDelegate = _ => DropOffToolsCommandExecute()
            };
            DropOffOtherUserToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)556, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => DropOffOtherUserToolsCommandCanExecute(),
                ExecuteDelegate = _ => DropOffOtherUserToolsCommandExecute()
            };
            PickUpToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)557, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => PickUpToolsCommandCanExecute(),
                ExecuteDelegate = _ => PickUpToolsCommandExecute()
            };
            DeliverToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)809, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => DeliverToolsCommandCanExecute(),
                ExecuteDelegate = _ => DeliverToolsCommandExecute()
            };
            ReceiveToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)823, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => ReceiveToolsCommandCanExecute(),
                ExecuteDelegate = _ => ReceiveToolsCommandExecute()
            };
            ReloadBagsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)852, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => ReloadBagsCommandCanExecute(),
                ExecuteDelegate = _ => ReloadBagsCommandExecute()
            };
            TrackingBagsEditorCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)562, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => TrackingBagsEditorCommandCanExecute(),
                ExecuteDelegate = _ => TrackingBagsEditorCommandExecute()
            };
            LogOutCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)818, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => LogOutCommandCanExecute(),
                ExecuteDelegate = _ => LogOutCommandExecute()
            };
            // Deleting personal tools needs neither a permission nor hardware login support, so it
            // is blocked only while a workflow is active.
            DeletePersonalToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)877, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => WorkFlowCanStart(Permissions.SelfServiceAllowed, noPermissionRequired: true, requiresHardware: false),
                ExecuteDelegate = _ => DeletePersonalToolsCommandExecute()
            };
            ReturnToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)1701, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => ReturnToolsCommandCanExecute(),
                ExecuteDelegate = _ => ReturnToolsCommandExecute()
            };
            IssueToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)1700, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => IssueToolsCommandCanExecute(),
                ExecuteDelegate = _ => IssueToolsCommandExecute()
            };
            IssueFilteredToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)2184, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => IssueFilteredToolsCommandCanExecute(),
                ExecuteDelegate = _ => IssueFilteredToolsCommandExecute()
            };
            ReturnFilteredToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)2185, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => ReturnFilteredToolsCommandCanExecute(),
                ExecuteDelegate = _ => ReturnFilteredToolsCommandExecute()
            };
            ReturnToolsForOtherUserCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)1731, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => ReturnToolsForOtherUserCommandCanExecute(),
                ExecuteDelegate = _ => ReturnToolsForOtherUserCommandExecute()
            };
            VerifyToolsCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)1720, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => VerifyToolsCommandCanExecute(),
                ExecuteDelegate = _ => VerifyToolsCommandExecute()
            };
            AuditCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)1753, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => AuditCommandCanExecute(),
                ExecuteDelegate = _ => AuditCommandExecute()
            };
            RestockCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)2079, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => RestockCommandCanExecute(),
                ExecuteDelegate = _ => RestockCommandExecute(),
            };
            LoadToolIntoCompartmentCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)2085, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => LoadToolIntoCompartmentCommandCanExecute(),
                ExecuteDelegate = _ => LoadToolIntoCompartmentCommandExecute(),
            };
            RemoveToolsFromCompartmentCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)2092, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => RemoveToolsFromCompartmentCommandCanExecute(),
                ExecuteDelegate = _ => RemoveToolsFromCompartmentCommandExecute(),
            };

            // Menu uses the same permission-free, hardware-free availability rule as personal tool
            // deletion.
            MenuCommand = new AdvancedCommand(TheDeviceInfo.ErrorHandlerFactory, (ConditionLocations)1745, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = _ => WorkFlowCanStart(Permissions.SelfServiceAllowed, noPermissionRequired: true, requiresHardware: false),
                ExecuteDelegate = _ =>
                {
                    // When the hardware layer is not an AbstractDeviceStateManager, executing the
                    // menu does nothing and no flag is set.
                    if (TheDeviceInfo.HardwareLayer is AbstractDeviceStateManager adsm)
                    {
                        // The Started event is suppressed. OnMenuCommandComplete is handed to the
                        // state manager's menu command as its completion action, so the screen can
                        // be resumed afterwards.
                        LaunchWorkFlow(() => adsm.MenuCommand.Execute(new Action(OnMenuCommandComplete)), suppressTipEvent: true);
                    }
                }
            };

        }

        /// <summary>
        /// Completion action for the menu. It posts a Continue transition on a background task into
        /// OnTipProcessTransition, which clears the workflow flag if IsComplete reports Continue as
        /// complete.
        /// </summary>
        private void OnMenuCommandComplete()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler((ConditionLocations)1772, TheDeviceInfo, () =>
            {
                OnTipProcessTransition(TipProcessTransitions.Continue);
            });
        }

        /// <summary>
        /// The device info
        /// </summary>
        public IDeviceInfo TheDeviceInfo { get; }

        /// <summary/>
        public string LogOutMessage => LocalizedText.GUIStrings.LogoutClick;

        /// <summary/>
        public ICommand DropOffToolsCommand { get; }

        /// <summary/>
        public ICommand DropOffOtherUserToolsCommand { get; }

        /// <summary/>
        public ICommand PickUpToolsCommand { get; }

        /// <summary/>
        public ICommand DeliverToolsCommand { get; }

        /// <summary/>
        public ICommand ReceiveToolsCommand { get; }

        /// <summary/>
        public ICommand ReloadBagsCommand { get; }

        /// <summary/>
        public ICommand TrackingBagsEditorCommand { get; }

        /// <summary/>
        public ICommand LogOutCommand { get; }

        /// <summary/>
        public ICommand DeletePersonalToolsCommand { get; }

        /// <summary/>
        public ICommand ReturnToolsCommand { get; }

        /// <summary/>
        public ICommand ReturnToolsForOtherUserCommand { get; }

        /// <summary/>
        public ICommand IssueToolsCommand { get; }

        /// <summary/>
        public ICommand IssueFilteredToolsCommand { get; }

        /// <summary/>
        public ICommand ReturnFilteredToolsCommand { get; }

        /// <summary/>
        public ICommand VerifyToolsCommand { get; }

        /// <summary/>
        public ICommand MenuCommand { get; }

        /// <summary/>
        public ICommand AuditCommand { get; }

        /// <summary/>
        public ICommand RestockCommand { get; }

        /// <summary/>
        public ICommand LoadToolIntoCompartmentCommand { get; }

        /// <summary/>
        public ICommand RemoveToolsFromCompartmentCommand { get; }

        /// <summary/>
        public override string UserInstructions
        {
            // Falls back to the hardware-error text whenever any link in the HardwareLayer chain
            // is null or login is unsupported, so a stored instruction stays hidden until the
            // hardware is usable.
            get => TheDeviceInfo?.HardwareLayer?.HardwareInterface?.SupportsLogin == true ? mUserInstructions : LocalizedText.GUIStrings.HardwareErrorPreventsAccess;
            // Raises change notification even though the visible value may still be the
            // hardware-error text.
            protected set
            {
                mUserInstructions = value;
                OnPropertyChanged(nameof(UserInstructions));
            }
        }

        /// <summary>
        /// Supplied by derived classes. The optional list and the scanned flag let the scan path
        /// return one already-scanned tool, and let the filtered return pass the tools the user
        /// chose.
        /// </summary>
        protected abstract AbstractToolReturnStateManager GetToolReturnStateManager(IDeviceInfo info,
            ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee,
            List<ToolDisplay> preSelectedReturnList = null,
            bool preSelectedSingleToolReturnAlreadyScanned = false);

        /// <summary>
        /// Supplied by derived classes. preSelectedTools is filled by compartment scans and by the
        /// filtered issue dialog.
        /// </summary>
        protected abstract AbstractToolIssueStateManager GetToolIssueStateManager(IDeviceInfo info,
            ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null);

        /// <summary>
        /// Supplied by derived classes for the verify workflow.
        /// </summary>
        protected abstract VerificationStateManager GetVerificationStateManager(IDeviceInfo info);

        /// <summary>
        /// Supplied by derived classes. It is only reachable when RestockCanExecute is overridden
        /// to return true.
        /// </summary>
        protected abstract AbstractToolRestockStateManager GetRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache);

        protected bool SupportsAudit { get; }

        protected bool SupportsDropOffBags { get; }

        /// <summary/>
        public bool ShowCourierWorkFlows => HasCourierPermissions;

        /// <summary/>
        public bool ShowCourierDropOffWorkFlows => HasDropOffCompartments && HasCourierPermissions;

        /// <summary/>
        public bool HasCourierPermissions { get; }

        /// <summary/>
        public bool ShowDropOffForOthers => HasDropOffCompartments && mHasDropOffForOthersPermissions;

        /// <summary/>
        public bool ShowReturnForOthers => HasInventoryCompartments && mHasDropOffForOthersPermissions;

        /// <summary>
        /// Restock stays disabled unless a derived class overrides this; RestockCommandCanExecute
        /// checks it before permissions.
        /// </summary>
        protected virtual bool RestockCanExecute => false;

        /// <summary/>
        public bool HasToolsForReceive
        {
            get => mHasToolsForReceive;
            set
            {
                // Only change notification is raised here. Command availability is refreshed
                // separately through ThreadHelper.RefreshCommandCanExecute in
                // OnTipProcessTransition.
                mHasToolsForReceive = value;
                OnPropertyChanged(nameof(HasToolsForReceive));
            }
        }

        /// <summary/>
        public bool HasInventoryCompartments { get; }

        /// <summary/>
        public bool HasDropOffCompartments { get; }

        /// <summary>
        /// Builds the load view model with its two middle arguments null. It is used only by
        /// LoadToolIntoCompartmentCommandExecute.
        /// </summary>
        private ToolLoadProcessVM GetToolLoadManager(IDeviceInfo deviceInfo, ToolDisplayCache toolDisplayCache)
        {
            return new ToolLoadProcessVM(deviceInfo, null, null, toolDisplayCache);
        }

        /// <summary>
        /// Builds the remove view model with a null last argument. It is used only by
        /// RemoveToolsFromCompartmentCommandExecute.
        /// </summary>
        private ToolRemoveProcessVM GetToolRemoveManager(IDeviceInfo deviceInfo, ToolDisplayCache toolDisplayCache)
        {
            return new ToolRemoveProcessVM(deviceInfo, toolDisplayCache, null);
        }

        /// <summary/>
        public override void Activate()
        {
            // Scans and tip-process transitions are delivered on background threads, which is why
            // scan handling and the workflow flag use locks. Both handlers stay registered until
            // OnFinished.
            TheDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedUserScanReceived, ThreadOption.BackgroundThread, true);
            TheDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Subscribe(OnTipProcessTransition, ThreadOption.BackgroundThread, true);
            base.Activate();
        }

        /// <summary>
        /// True only when at least one tool in process is destined for the logged-in employee. A
        /// null tool list manager or in-process list yields false through the == true comparison.
        /// </summary>
        private bool CheckHasToolsForReceive()
        {
            if (TheDeviceInfo.HardwareLayer is LockerHubStateManager hw)
            {
                // For example, in-process tools with destination ids 7 and 12 and a logged-in
                // employee id of 12 give true.
                return hw.ToolListManager?.ToolsInProcess?.Any(x => x.Item1.DestEmpId == mCurrentLoggedInInfo.Employee.Id) == true;
            }
            else
            {
                // Any other hardware layer type is logged as an error and treated as having
                // nothing to receive.
                Log.Write(Log.Type.Error, "Expected HardwareLayer to be " + nameof(StateManagers.LockerHubStateManager));
                return false;
            }
        }

        /// <summary>
        /// Reacts to tip-process transitions on a background task. Logout ends the session through
        /// the logout callback, and a completing transition re-enables workflows.
        /// </summary>
        private void OnTipProcessTransition(TipProcessTransitions transitionType)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.TransferToolOnTipProcessTransition, TheDeviceInfo, () =>
                {
                    // Logout returns before the completion branch, so mIsWorkflowActive is left
                    // unchanged and no command refresh happens.
                    if (transitionType == TipProcessTransitions.Logout)
                    {
                        LogOutInternal();
                        return;
                    }

                    if (transitionType.IsComplete())
                    {
                        // The receive flag is refreshed before the workflow flag is released, so
                        // the Receive button reflects tools that arrived during the workflow that
                        // just ended.
                        HasToolsForReceive = CheckHasToolsForReceive();
                        lock (mWorkFlowLock)
                        {
                            mIsWorkflowActive = false;
                        }
                        // Without this refresh, buttons disabled while the workflow ran would stay
                        // disabled until something else re-queried CanExecute.
                        ThreadHelper.RefreshCommandCanExecute();
                    }
                }
            );
        }

        /// <summary>
        /// Routes each processed scan by its payload type. Scans that arrive while a workflow is
        /// active are dropped without any message.
        /// </summary>
        private void OnProcessedUserScanReceived(UserScanData processedData)
        {
            lock (mScanProcessLock)
            {
                if (mIsWorkflowActive)
                {
                    return;
                }
                // Tool scans: a tool belonging to another device location goes to the transfer
                // handler, an issued tool in a compartment starts a return, and any other tool
                // only produces a message.
                if (processedData is BarCodeScanData<ToolDisplay> { Item: { } tool })
                {
                    // The tool's DeviceLocationID is compared against this device's location id.
                    if (tool.ToolInfo.DeviceLocationID != TheDeviceInfo.DeviceLocation.Id)
                    {
                        // ToolScanActions is a flag set in which each scan reaction has its own
                        // flag; when a flag is off, the scan is only logged.
                        if (TheDeviceInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.WhenToolIsAtAnotherLocation))
                        {
                            LaunchWorkFlow(() =>
                                {
                                    // Only a cancelled result is handled in the callback. It posts
                                    // a Continue transition on a background task so the screen can
                                    // resume.
                                    new DifferentDeviceToolHandlerCompartmentDeviceVM(tool, TheDeviceInfo, mCache, HasInventoryCompartments,
                                        (r) =>
                                        {
                                            if(r.IsCancelled())
                                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.TransferToolOnCancelDifferentDevice, TheDeviceInfo, () =>
                                                {
                                                    OnTipProcessTransition(TipProcessTransitions.Continue);
                                                }
                                            );
                                        }
                                    ).Launch();
                                },
                                suppressTipEvent: false
                            );
                        }
                        else
                        {
                            Log.Write(@"Transfer tool scan action option disabled");
                        }
                    }
                    else
                    {
                        // A tool at this location without compartment info is not held in any
                        // compartment, so only a spoken message is raised.
                        if (tool.CompartmentInfo != null)
                        {
                            if (tool.IsIssued)
                            {
                                if (TheDeviceInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.WhenToolIsIssued))
                                {
                                    var proceed = false;
                                    // The return is allowed for the tool's own holder, or for
                                    // anyone with permission to return for others, in which case
                                    // the holder's name is announced. Otherwise a no-permission
                                    // message names the holder and nothing launches.
                                    if (tool.IsIssuedForEmployee(TheDeviceInfo.CurrentEmployee.Id))
                                    {
                                        proceed = true;
                                    }
                                    else if (TheDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.CanReturnIssuedToolsForOtherEmployees])
                                    {
                                        proceed = true;
                                        TheDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, string.Format(LocalizedText.GUIStrings.ReturningForUserX, tool.IssuedTool.Employee.DisplayName)));
                                    }
                                    else
                                    {
                                        TheDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, string.Format(LocalizedText.GUIStrings.NoPermissionToReturnForUserX, tool.IssuedTool.Employee.DisplayName)));
                                    }

                                    if (proceed)
                                    {
                                        // The return runs for the employee holding the tool, not
                                        // the scanning employee. The scanned tool is preselected
                                        // and marked as already scanned.
                                        LaunchWorkFlow(() => GetToolReturnStateManager(TheDeviceInfo, mCache, tool.IssuedTool.Employee,
                                            new List<ToolDisplay> {tool}, true).Start());    
                                    }

                                }
                                else
                                {
                                    Log.Write(@"Tool return scan option disabled");
                                }
                            }
                            else
                            {
                                // A tool in a compartment that is not issued cannot be returned,
                                // so the message is spoken and the tool is shown with an empty
                                // option list.
                                base.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, LocalizedText.GUIStrings.ToolIsNotIssued));
                                new ToolDisplayWithOptionsVM(
                                    LocalizedText.GUIStrings.ToolIsNotIssued,
                                    string.Empty,
                                    TheDeviceInfo,
                                    tool,
                                    new List<ScreenObjectSelectorDisplay>(),
                                    5, true).Launch();
                            }
                        }
                        else
                        {
                            base.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, LocalizedText.GUIStrings.ToolNotAssignedToCompartment));
                        }
                    }
                }
                else if (processedData is BarCodeScanData<WcfToolProcessHistory> { Item: { } toolHistory })
                {
                    // Only one history overlay is kept. The previous one is finished first when
                    // its finish command can execute, and then the new one replaces it.
                    mCurrentToolProcessHistoryOverlay?.FinishCommand?.WhenNotNull()?.Tee(c=>
                    {
                        if(c.CanExecute(null))
                        {
                            c.Execute(null);
                        }
                    });
                    mCurrentToolProcessHistoryOverlay = new ToolProcessInfoVM(TheDeviceInfo, toolHistory)
                        .LaunchInOverlay();
                }
                else if (processedData is BarCodeScanData<WcfCompartment> { Item: { } compartmentItem })
                {
                    // Compartment scans react only when their flag is enabled, and only for
                    // inventory compartment types; other compartment types are ignored silently.
                    if (TheDeviceInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.WhenCompartmentIsScanned))
                    {
                        // The ToolID pattern both checks that a tool is assigned to the
                        // compartment and captures its id for the lookup.
                        if (compartmentItem.Type.SupportsToolInventory() && compartmentItem.ToolID is { } toolId)
                        {
                            using (var conn = DalFactory.GetDbConnection(TheDeviceInfo.DbConnectionString))
                            {
                                conn.Open();
                                // The tool is read from the database by primary key. If no row is
                                // found, nothing happens.
                                var resultTool = new ToolDisplayGetter(conn, TheDeviceInfo.UserDefinedFieldCache).GetByPrimaryKey(toolId );
                                if (resultTool != null)
                                {
                                    if (!resultTool.IsIssued)
                                    {
                                        // An available tool starts the issue workflow with that
                                        // tool preselected.
                                        LaunchWorkFlow(() => GetToolIssueStateManager(TheDeviceInfo, mCache, new List<ToolDisplay> { resultTool }).Start());
                                    }
                                    else
                                    {
                                        // if the tool is issued, then the user should return it only.
                                        TheDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                                            new SoundInfo(SoundFiles.None, LocalizedText.GUIStrings.ToolsIssuedPreviously));
                                        new ToolDisplayWithOptionsVM(
                                            LocalizedText.GUIStrings.ToolsIssuedPreviously,
                                            string.Empty,
                                            TheDeviceInfo,
                                            resultTool,
                                            new List<ScreenObjectSelectorDisplay>(),
                                            5, true).Launch();
                                    }
                                }
                            }
                        }
                        else if (compartmentItem.Type.SupportsToolInventory())
                        {
                            // An inventory compartment with no tool id gets a spoken not-assigned
                            // message.
                            TheDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, LocalizedText.GUIStrings.ToolNotAssignedToCompartment));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Removes the two handlers added in Activate before base cleanup, so a finished screen no
        /// longer handles scans or transitions.
        /// </summary>
        protected override void OnFinished()
        {
            TheDeviceInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedUserScanReceived);
            TheDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Unsubscribe(OnTipProcessTransition);
            base.OnFinished();
        }

        /// <summary>
        /// Returns false and shows a message when there is no service interface. Callers then skip
        /// LaunchWorkFlow, so the workflow flag is never set in that case.
        /// </summary>
        private bool DeviceIsOnlinePrecheck()
        {
            if (TheDeviceInfo.ServiceInterface == null)
            {
                Log.Write(@"Workflow aborted due to lack of service connection");
                new MessageOverlayVM(LocalizedText.GUIStrings.ServiceConnectionRequired, TheDeviceInfo).Launch();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared availability rule: false while a workflow is active. Otherwise the permission
        /// check is skipped when noPermissionRequired is true, and hardware login support is
        /// required unless requiresHardware is false. For example, (DropOffAllowed, true, false)
        /// depends only on the active flag.
        /// </summary>
        private bool WorkFlowCanStart(Permissions requiredPermission, bool noPermissionRequired = false, bool requiresHardware = true)
        {
            // Read without taking mWorkFlowLock. LaunchWorkFlow repeats the check under the lock
            // before anything starts.
            if (mIsWorkflowActive) return false;
            if (!noPermissionRequired)
            {
                if (!TheDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)requiredPermission])
                {
                    return false;
                }
            }
            // A null hardware layer or interface makes hardware-dependent workflows unavailable.
            return !requiresHardware || TheDeviceInfo.HardwareLayer?.HardwareInterface?.SupportsLogin == true;
        }

        private bool DropOffToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.DropOffAllowed);
        }

        /// <summary>
        /// Starts a drop-off with the current employee passed as the target employee; the
        /// for-others variant passes the chosen employee in that position.
        /// </summary>
        private void DropOffToolsCommandExecute()
        {
            if (DeviceIsOnlinePrecheck())
            {
                LaunchWorkFlow(() => new DropOffStateManager(TheDeviceInfo, mCache,
                    mCurrentLoggedInInfo, TheDeviceInfo.CurrentEmployee).Start());
            }
        }

        private bool DropOffOtherUserToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.DropOffForOthers);
        }

        /// <summary>
        /// Fetches the employees with issued tools from the service behind a please-wait overlay,
        /// then lets the user pick one.
        /// </summary>
        private void DropOffOtherUserToolsCommandExecute()
        {
            if (!DeviceIsOnlinePrecheck())
            {
                return;
            }

            new PleaseWaitVM(() =>
            {
                // A null service interface inside the wrapper throws a ToolControlException with a
                // hardware error code, which covers a connection lost after DeviceIsOnlinePrecheck
                // passed. Results are sorted by display name.
                var employees = LockerHubServiceOperationWrapper.TryServiceOp_Exception(TheDeviceInfo, ConditionLocations.TryToolOperationGetEmployeesWithToolsTrapError, () =>
                        (TheDeviceInfo.ServiceInterface ?? throw new ToolControlException(new ConditionInfo(ConditionCodes.HardwareError, ConditionLocations.TryToolOperationGetEmployeesWithToolsTrapError, LocalizedText.GUIStrings.ServiceConnectionRequired)))
                        .GetEmployeesWithIssuedTools()
                        .Select(e => new SelectableScreenObject(e))
                        .OrderBy(e => e.DisplayName), true, true);

                // The spoken prompt is either the selection request or the none-available text,
                // depending on whether the list is empty.
                TheDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, employees.Any() ? LocalizedText.GUIStrings.SelectEmployeeForToolDropOff : LocalizedText.GUIStrings.NoneAvailable));

                // The dialog is launched on its own background task with its own condition
                // location, so errors raised while showing it are reported apart from the
                // download.
                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.TryToolOperationGetEmployeesWithToolsTask, TheDeviceInfo, () =>
                {
                    new MultiItemSelectVM(TheDeviceInfo, LocalizedText.GUIStrings.SelectEmployeeForToolDropOff,
                        employees,
                        obj =>
                        {
                            // The chosen employee's drop-off is started through
                            // LaunchWorkFlow, which sets the workflow flag for it.
                            if (obj != null && obj.Count > 0)
                            {
                                // Only the first selected item is used, and it is cast to
                                // WcfEmployee.
                                var employee = (WcfEmployee)obj.First();
                                Log.Write($@"User selected {employee.Id}/{employee.DisplayName}");
                                LaunchWorkFlow(() => new DropOffStateManager(TheDeviceInfo, mCache,
                                    mCurrentLoggedInInfo, employee)
                                    .Start());
                            }
                            else
                            {
                                Log.Write(@"User canceled selection");
                            }
                        }, true, false, false, 5, 4, false, LocalizedText.GUIStrings.NoneAvailable,
                        HorizontalAlignment.Center, VerticalAlignment.Center, 0, false).Launch();
                });
            },
                LocalizedText.GUIStrings.Downloading, TheDeviceInfo, ConditionLocations.DropOffFailToolOperationGetEmployeesWithTools).Launch();
        }

        private bool PickUpToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void PickUpToolsCommandExecute()
        {
            if (DeviceIsOnlinePrecheck())
            {
                LaunchWorkFlow(() => new PickupStateManager(TheDeviceInfo, mCache, mCurrentLoggedInInfo).Start());
            }
        }

        private bool DeliverToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void DeliverToolsCommandExecute()
        {
            if (DeviceIsOnlinePrecheck())
            {
                LaunchWorkFlow(() => new DeliveryStateManager(TheDeviceInfo, mCache).Start());
            }
        }

        private bool ReceiveToolsCommandCanExecute()
        {
            // noPermissionRequired is true, so DropOffAllowed is not checked. The button needs an
            // idle screen, hardware login support and at least one tool awaiting this employee.
            return WorkFlowCanStart(Permissions.DropOffAllowed, true) && HasToolsForReceive;
        }

        private void ReceiveToolsCommandExecute()
        {
            if (DeviceIsOnlinePrecheck())
            {
                LaunchWorkFlow(() => new ToolReceiveStateManager(TheDeviceInfo, mCache).Start());
            }
        }

        private bool ReloadBagsCommandCanExecute()
        {
            // Bag reload needs drop-off compartments, courier permission and hardware login
            // support.
            return SupportsDropOffBags && WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void ReloadBagsCommandExecute()
        {
            // Unlike most service-backed workflows, this one runs no online precheck.
            LaunchWorkFlow(() => new BagReload.BagReloadStateManager(TheDeviceInfo).Start());
        }

        private bool TrackingBagsEditorCommandCanExecute()
        {
            // The bag editor needs drop-off compartments and a logged-in employee, but neither a
            // permission nor hardware.
            return SupportsDropOffBags && TheDeviceInfo.IsEmployeeLoggedIn && WorkFlowCanStart(Permissions.DropOffAllowed, true, false);
        }
        private void TrackingBagsEditorCommandExecute()
        {
            if (DeviceIsOnlinePrecheck())
            {
                // Bag creation rights come from the CanCreateBags permission. The editor's close
                // callback posts a Continue transition through OnTipProcessTransition on a
                // background task.
                LaunchWorkFlow(() =>
                    new TrackingBagsEditorVM(TheDeviceInfo, TheDeviceInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.CanCreateBags],
                            TheDeviceInfo.DeviceParameters.ServiceParameters, mCache, true,
                            () =>
                            {
                                ThreadHelper.BackgroundTaskWithDisplayHandler(
                                    ConditionLocations.
                                        AfterEditTrackingBagsEditorWithoutEmployeeLogOut, TheDeviceInfo, () =>
                                    {
                                        OnTipProcessTransition(TipProcessTransitions.Continue);
                                    });
                            }));
            }
        }

        private bool LogOutCommandCanExecute()
        {
            // Logout needs no permission and no hardware, so it stays available on a failed device
            // unless a workflow is active.
            return WorkFlowCanStart(Permissions.DropOffAllowed, noPermissionRequired: true, requiresHardware: false);
        }

        private void LogOutCommandExecute()
        {
            // Going through LaunchWorkFlow sets the workflow flag and closes any history overlay
            // before the callback runs; the Started event is suppressed.
            LaunchWorkFlow(LogOutInternal, suppressTipEvent: true);
        }

        private void LogOutInternal()
        {
            mLogOutCallback();
        }

        private void DeletePersonalToolsCommandExecute()
        {
            if (DeviceIsOnlinePrecheck())
            {
                LaunchWorkFlow(() =>
                    new DeletePersonalToolsManager(TheDeviceInfo, mCache).Start());
            }
        }

        private bool ReturnToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.DropOffAllowed);
        }

        private void ReturnToolsCommandExecute()
        {
            // Returns tools for the session employee, with no preselection.
            LaunchWorkFlow(() => GetToolReturnStateManager(TheDeviceInfo, mCache, TheDeviceInfo.SessionEmployee).Start());
        }

        private bool ReturnToolsForOtherUserCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.CanReturnIssuedToolsForOtherEmployees);
        }

        /// <summary>
        /// Builds the choice list from local inventory rather than the service, and holds the
        /// workflow flag while the dialog is open.
        /// </summary>
        private void ReturnToolsForOtherUserCommandExecute()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.TryToolOperationGetEmployeesWithIssuedToolsTask, TheDeviceInfo, () =>
            {
                // With any other tool list manager type, nothing happens.
                if (TheDeviceInfo.HardwareLayer?.ToolListManager is LockerHubToolListVM tlm)
                {
                    lock (mWorkFlowLock)
                    {
                        // The flag is taken directly, so scans and other commands are blocked
                        // while the user chooses. If it is already set, the request is dropped.
                        if (mIsWorkflowActive) return;
                        mIsWorkflowActive = true;
                    }

                    // Only issued tools in compartments count, and grouping by employee id keeps
                    // one entry per holder. For example, tools issued to ids 3, 3 and 9 give two
                    // entries.
                    var employees = tlm.ToolInventory.Where(ti => ti.CompartmentInfo != null && ti.IsIssued)
                        .Select(ti => ti.IssuedTool.Employee).GroupBy(e => e.Id)
                        .Select(g => new SelectableScreenObject(g.First())).ToList();

                    new MultiItemSelectVM(TheDeviceInfo, LocalizedText.GUIStrings.SelectEmployeeForToolDropOff,
                        employees,
                        obj =>
                        {
                            lock (mWorkFlowLock)
                            {
                                // Released before LaunchWorkFlow, which would otherwise refuse to
                                // start because the flag is still set. On cancel the flag also
                                // stays released.
                                mIsWorkflowActive = false;
                            }

                            if (obj != null && obj.Count > 0)
                            {
                                var employee = (WcfEmployee)obj.First();
                                Log.Write($@"User selected {employee.Id}/{employee.DisplayName}");

                                LaunchWorkFlow(() => GetToolReturnStateManager(TheDeviceInfo, mCache, employee).Start());
                            }
                            else
                            {
                                Log.Write(@"User canceled selection");
                            }
                        }, true, false, false, 5, 4, false, LocalizedText.GUIStrings.NoneAvailable,
                        HorizontalAlignment.Center, VerticalAlignment.Center, 15, false).Launch();
                }
            });
        }

        private bool IssueToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.DropOffAllowed);
        }

        private void IssueToolsCommandExecute()
        {
            LaunchWorkFlow(() => GetToolIssueStateManager(TheDeviceInfo, mCache).Start());
        }

        private bool IssueFilteredToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void IssueFilteredToolsCommandExecute()
        {
            lock (mWorkFlowLock)
            {
                if (mIsWorkflowActive) return;
                mIsWorkflowActive = true;
            }
            // The dialog receives the LockerHubToolListVM's inventory. The flag is held during
            // selection and released in the callback, as in the return-for-other flow.
            new ToolIssueFilteredSelectVM((((TheDeviceInfo.HardwareLayer.ToolListManager) as LockerHubToolListVM).ToolInventory), TheDeviceInfo, (toolsToIssue) =>
            {
                lock (mWorkFlowLock)
                {
                    mIsWorkflowActive = false;
                }
                // A null or empty selection releases the flag and starts nothing.
                if (toolsToIssue != null && toolsToIssue.Count > 0)
                {
                    LaunchWorkFlow(() => GetToolIssueStateManager(TheDeviceInfo, mCache, toolsToIssue).Start());
                }
            }).Launch();
        }

        private bool ReturnFilteredToolsCommandCanExecute()
        {
            return WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void ReturnFilteredToolsCommandExecute()
        {
            lock(mWorkFlowLock)
            {
                if (mIsWorkflowActive) return;
                mIsWorkflowActive = true;
            }
            // Uses the same flag handling as the filtered issue. The chosen tools are returned on
            // behalf of the session employee.
            new ToolReturnFilteredSelectVM((TheDeviceInfo.HardwareLayer.ToolListManager as LockerHubToolListVM).ToolInventory,
                TheDeviceInfo,
                (toolsToReturn) =>
                {
                    lock (mWorkFlowLock)
                    {
                        mIsWorkflowActive = false;
                    }
                    if (toolsToReturn != null && toolsToReturn.Count > 0)
                    {
                        LaunchWorkFlow(() => GetToolReturnStateManager(TheDeviceInfo, mCache, TheDeviceInfo.SessionEmployee, toolsToReturn).Start());
                    }
                }).Launch();
        }

        private bool VerifyToolsCommandCanExecute()
        {
            // Verification is offered only when the tool list manager is a LockerHubToolListVM and
            // at least one tool across all users needs verification. For example, NumNeedsVerify
            // of 0 disables it even with permission.
            if (TheDeviceInfo.HardwareLayer?.ToolListManager is LockerHubToolListVM tcm)
            {
                if (tcm.AllUsersStats.NumNeedsVerify == 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return WorkFlowCanStart(Permissions.ToolVerificationAllowed);
        }

        private void VerifyToolsCommandExecute()
        {
            LaunchWorkFlow(() => GetVerificationStateManager(TheDeviceInfo).Start());
        }

        private bool AuditCommandCanExecute()
        {
            // Audit needs an inventory compartment, the CourierAssistAllowed permission and
            // hardware login support.
            return SupportsAudit && WorkFlowCanStart(Permissions.CourierAssistAllowed);
        }

        private void AuditCommandExecute()
        {
            // The session is restarted for the same employee before the audit opens, with the end
            // time taken from the current UTC clock.
            LaunchWorkFlow(() =>
            {
                var entryEmployee = TheDeviceInfo.SessionEmployee; //hold for later

                TheDeviceInfo.EndSession(DateTime.UtcNow, true); //log out current user
                TheDeviceInfo.StartSession(new LogInCompleteData { Employee = entryEmployee });

                // When the audit finishes it publishes a Logout transition, which
                // OnTipProcessTransition turns into the logout callback instead of clearing the
                // workflow flag.
                new LockerHubAuditManager(TheDeviceInfo, () =>
                {
                    TheDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Publish(TipProcessTransitions.Logout);

                }).Launch();
            });
        }

        private bool RestockCommandCanExecute()
        {
            // Both the derived-class switch and courier permission with hardware must allow
            // restock.
            return RestockCanExecute && WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void RestockCommandExecute()
        {
            LaunchWorkFlow(() => GetRestockStateManager(TheDeviceInfo, mCache).Start());
        }

        private bool LoadToolIntoCompartmentCommandCanExecute()
        {
            // Loading and removal need inventory compartments, courier permission and hardware
            // login support.
            return HasInventoryCompartments && WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void LoadToolIntoCompartmentCommandExecute()
        {
            LaunchWorkFlow(() =>
                GetToolLoadManager(TheDeviceInfo, mCache).Start());
        }

        private bool RemoveToolsFromCompartmentCommandCanExecute()
        {
            return HasInventoryCompartments && WorkFlowCanStart(Permissions.CourierModeAllowed);
        }

        private void RemoveToolsFromCompartmentCommandExecute()
        {
            LaunchWorkFlow(() =>
                GetToolRemoveManager(TheDeviceInfo, mCache).Start());
        }

        /// <summary>
        /// Single entry point for starting workflows. It claims mIsWorkflowActive under the lock;
        /// when the flag is already set, it logs an error and returns false without running the
        /// action.
        /// </summary>
        private bool LaunchWorkFlow(Action workflowAction, bool suppressTipEvent = false)
        {
            var didLaunch = false;
            lock (mWorkFlowLock)
            {
                if (!mIsWorkflowActive)
                {
                    mIsWorkflowActive = true;
                    didLaunch = true;
                }
                else
                {
                    Log.Write(Log.Type.Error, @"Work flow already active, not launching new request");
                }
            }

            if (didLaunch)
            {
                // A history overlay left open from a scan is finished and forgotten before the
                // workflow shows its own screens.
                if (mCurrentToolProcessHistoryOverlay?.FinishCommand?.CanExecute(null) == true)
                {
                    mCurrentToolProcessHistoryOverlay.FinishCommand.Execute(null);
                    mCurrentToolProcessHistoryOverlay = null;
                }

                // Started is published unless suppressed; the menu and logout paths suppress it.
                if (!suppressTipEvent)
                {
                    TheDeviceInfo.EventManager.GetEvent<Events.TipProcessTransitionEvent>().Publish(TipProcessTransitions.Started);
                }
                // The action runs after the lock is released. The flag stays set until a
                // completing tip-process transition clears it.
                workflowAction?.Invoke();
            }

            return didLaunch;
        }
    }
}
