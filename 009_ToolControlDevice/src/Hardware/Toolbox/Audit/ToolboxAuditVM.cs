using GuiShared;
using GuiShared.Device.Hardware;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Audit;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.StateManagers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    /// <summary>
    /// View model for the overlay shown during an audit there is a screen
    ///  if there is an audit to do after the drawer is closed
    ///  
    /// State is a lot different from login/unlock, so the overlays are completely independent
    /// For features that require coordination between the two, the toolbox login
    ///  can keep a reference to the audit and publish events from there
    /// </summary>
    public class ToolboxAuditVM : AbstractOverlayVM
    {
        /// <summary>
        /// The device info is kept so commands, confirmations and event log saving can reach the
        /// hardware layer and database after construction.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private readonly IDeviceInfo mDeviceInfo;

        /// <summary>
        /// When true, Activate clears every drawer's good scan flag so the audit cannot finish
        /// until each drawer has been opened, confirmed and rescanned.
        /// </summary>
        private readonly bool mStartWithAllBadDrawerScans;

        /// <summary>
        /// This list is the template the audit queue is rebuilt from on every drawer open, and its
        /// event logs are what gets saved on success.
        /// </summary>
        private readonly List<AuditScreenObject> mAuditsInExecutionOrder;
    
        //Object to use a lock around executing the callback		
        private readonly object mAllDrawersAuditedCallbackLockObject = new object();
        //Callback to invoke once all drawers are confirmed/audited
        private Action<bool> mAllDrawersAuditedCallback;

        //Object to use a lock around all members that contribute to audit status
        private readonly object mDrawerAuditStatusLockObject = new object();

        //Saved data for the last TP change event
        private ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData mToolDetectionData;

        //Has a TP data processing event been received since the last open event
        private bool mIsToolDetectionDataProcessed;

        //Drawer state change data for the last open event
        private DrawerStateChangeData mDrawerStateChangedData;

        //Audits that still need to be performed
        private Queue<AuditScreenObject> mAuditQueue;

        //Has the last audit screen closed the drawer
        private bool mDrawerClosed;

        //Current user confirmation screen
        private IAuditConfirmation mCurrentConfirmation;

        //Get the hardware layer from the device info
        private IStateManager HardwareLayer => mDeviceInfo.HardwareLayer;

        /// <summary>
        /// Change notify property - AbstractToolDisplayList needed by the xaml for data binding
        /// Not telling the other layers that this exists, they do not need to be concerned with drawers
        /// </summary>
        public AbstractToolDisplayListVM ToolListManager => HardwareLayer.ToolListManager as AbstractToolDisplayListVM;

        /// <summary>
        /// Change notify property - Give access to the state manager's drawer states (drawer icons aren't in the change list either)
        /// </summary>
        public DrawerStateMonitor HardwareMonitor => HardwareLayer.HardwareMonitor as DrawerStateMonitor;

        /// <summary>
        /// Typed version of the hardware layer's hardware interface
        /// </summary>
        private ToolboxHardware HardwareInterface => (ToolboxHardware)((ToolboxStateManager)HardwareLayer).HardwareInterface;

        /// <summary>
        /// All Drawers Audited event callback constructor for View Model class
        /// </summary>
        /// <param name="deviceInfo">device interface for Hardware object and device storage</param>
        /// <param name="startWithAllBadDrawerScans">true to force all drawers to start as bad scans. Used for Tray Toss</param>
        /// <param name="allDrawersAuditedCallback">callback to be invoked with audit success, null for no callback</param>
        /// <param name="auditsInExecutionOrder">List containing references to the Audits to perform in execution</param>
        public ToolboxAuditVM(IDeviceInfo deviceInfo, bool startWithAllBadDrawerScans, Action<bool> allDrawersAuditedCallback, List<AuditScreenObject> auditsInExecutionOrder)
            : base(deviceInfo)
        {
            // The device info is needed again by HardwareLayer, confirmations and
            // SaveEventLogsToDatabase, so it is held for the life of the overlay.
            mDeviceInfo = deviceInfo; //Save off the device info
            mStartWithAllBadDrawerScans = startWithAllBadDrawerScans;
            mAllDrawersAuditedCallback = allDrawersAuditedCallback; //Save off the callback function to be used when all drawers are confirmed/audited
            // The list is kept by reference, so event logs added to its audit objects during
            // confirmations are the same ones saved when the audit finishes.
            mAuditsInExecutionOrder = auditsInExecutionOrder;

            //Setup basic cancel command (work required for audit required does not display this screen
            var baseCommand = new AdvancedCommand(mDeviceInfo.ErrorHandlerFactory, ConditionLocations.TMVM_atcAuditCancel, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelCommandExecute()
            };
            // Cancel is always executable and routes through AuditFinished(false), so a cancel
            // after a finished audit only logs and never invokes the callback twice.
            CancelCommand = baseCommand;
        }

        /// <summary>
        /// Starts the Audit process
        /// </summary>
        public override void Activate()
        {
            //If any drawer is untrained then we can not do an audit (we might need foam profile for customer service to diagnose)
            if (!HardwareMonitor.DrawerStates.All(x => x.IsTrained))
            {
                // The audit stops before any subscription is made, so OnFinished unsubscribing
                // here removes handlers that were never added, which is a no-op for both events.
                Log.Write("Cancelling audit because of untrained drawer(s)");
                // The message is launched before AuditFinished so the user sees why the audit
                // ended even though the callback reports failure.
                new MessageOverlayVM(GUIStrings.UntrainedDrawer, base.Info).Launch();
                // Reporting false here means no event logs are saved and the caller runs its
                // default process.
                AuditFinished(false);
                // Returning before base.Activate keeps this overlay from being activated.
                return;
            }

            //If called from tray toss, set all drawers to undo any good scans (prevents early termination of audits)
            if (mStartWithAllBadDrawerScans)
            {
                // Every drawer is forced to bad, so CheckForAllDrawersComplete cannot pass its all
                // good scans check until each drawer is rescanned.
                foreach (var drawer in HardwareMonitor.DrawerStates)
                {
                    // Without this, drawers already scanned good would let the audit end before
                    // the tray toss drawers were checked.
                    drawer.IsGoodScan = false;
                    drawer.Refresh(); //Causes a couple extra refreshes, but makes drawer indicators and bad drawer sounds work
                }
                //Play a sound to alert operator of drawers needing audit
                base.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolboxTrayTossDrawerMsg));
            }
            else
            {
                //Play sounds for bad scans (handles startup and any drawers that were received as bad scans)
                foreach (var drawer in HardwareMonitor.DrawerStates.Select((dwrstate, idx) => (dwrstate, idx)).Where(x => !x.dwrstate.IsGoodScan).Select(x => x.idx))
                {
                    // Drawer sounds are laid out consecutively from ToolboxDrawer1Msg, so the zero
                    // based index picks the drawer's message; for example, index 2 plays the third
                    // drawer's sound.
                    base.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolboxDrawer1Msg + drawer));
                }
            }

            //Subscribe to various events we need to control this screen
            base.Info.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>()
                .Subscribe(OnToolDetectionDataProcessed);
            // This handler runs under the status lock and drives the confirmation queue, and
            // OnFinished removes it so a finished overlay no longer reacts to drawer motion.
            HardwareInterface.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;

            // Subscriptions come before base activation so no drawer event arriving as the overlay
            // shows is missed.
            base.Activate();
        }

        /// <summary>
        /// Parent class sends unsubscribe messages for any subscriptions, but we also implemented a derived achor
        /// Implement our own subscribe clean-up method so we unsubscribe where we subscribed (finished happens earlier in some cases)
        /// </summary>
        protected override void OnFinished()
        {
            //Unsubscribe our drawer info event, prevent display events and memory leaks
            base.Info.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionDataProcessed);
            //Unsubscribe from hardware state change events
            HardwareInterface.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;

            // Handlers are removed before the base cleanup so no callback fires into a finished
            // overlay.
            base.OnFinished();
        }

        #region Audit Overlay Handlers

         /// <summary>
        /// Method executed when the tool detection algorithm finishes after drawer is closed
        /// If a different drawer is already open, it is fake and should be ignored
        /// </summary>
        /// <param name="data">Data from tool detection</param>
        private void OnToolDetectionDataProcessed(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData data)
        {
            // The data is stored outside the lock, while the processed flag is set inside it, so
            // the check below reads both together.
            mToolDetectionData = data;

            // The lock serializes this with drawer state changes, which reset
            // mIsToolDetectionDataProcessed on every open.
            lock (mDrawerAuditStatusLockObject)
            {
                mIsToolDetectionDataProcessed = true;
                // Completion needs both a closed drawer and fresh detection data, and either may
                // arrive last, so both handlers call this check.
                CheckForAllDrawersComplete();
            }
        }

        /// <summary>
        /// handler for drawer status indicator change
        /// receives data for the drawer status change event
        /// sets drawer audit status based on whether it's in confirmation list
        /// updates trained bool to find out whether drawer is in the training process for audit
        /// </summary>
        /// <param name="drawerData"></param>
        void OnDrawerStateChanged(DrawerStateChangeData drawerData)
        {
            //Check for conditions that indicate tool detection data is stale and requires re-process and thus delay bad scan reporting
            //Need a long unique ID for this error code (can't be sure boxes will be upgraded, and exceptions are a rare code path)
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TMVM_DrawerStateChanged, Info, () =>
                                                                                                         {
                                                                                                             // Drawer events and tool detection events can come
                                                                                                             // from different threads, so every audit status
                                                                                                             // field is changed only under this lock.
                                                                                                             lock (mDrawerAuditStatusLockObject)
                                                                                                             {
                                                                                                                 // An open starts a new scan cycle, so the closed
                                                                                                                 // flag and the processed flag are cleared to force
                                                                                                                 // waiting for new detection data.
                                                                                                                 if (drawerData.IsOpen)
                                                                                                                 {
                                                                                                                     //Bool to track whether the drawer has been open and then closed
                                                                                                                     mDrawerClosed = false;
                                                                                                                     //Reset data processing complete bool for drawer close later to wait for new data
                                                                                                                     mIsToolDetectionDataProcessed = false;

                                                                                                                     //Cancel existing confirmation if a new drawer was opened
                                                                                                                     if (mCurrentConfirmation != null && drawerData.DrawerNumber != mDrawerStateChangedData.DrawerNumber)
                                                                                                                     {
                                                                                                                         // The drawer is marked bad only when Close reports
                                                                                                                         // true, which the code treats as the confirmation
                                                                                                                         // being cut short.
                                                                                                                         if (mCurrentConfirmation.Close())
                                                                                                                         {
                                                                                                                             //If the original drawer wasn't closed properly, mark it as a bad scan
                                                                                                                             HardwareMonitor.DrawerStates[mDrawerStateChangedData.DrawerNumber - 1].IsGoodScan = false;
                                                                                                                             // DrawerNumber is one based, so it is shifted to
                                                                                                                             // index DrawerStates.
                                                                                                                             HardwareMonitor.DrawerStates[mDrawerStateChangedData.DrawerNumber - 1].Refresh(); //Causes a couple extra refreshes, but makes the below GoodScan event logic work to play a sound
                                                                                                                         }
                                                                                                                         //Invalidate screen
                                                                                                                         mCurrentConfirmation = null;
                                                                                                                     }
                                                                                                                     
                                                                                                                     //Save data on current open event for later
                                                                                                                     mDrawerStateChangedData = drawerData;

                                                                                                                     //No confirmation for other drawers in audit queue means it was just opened and/or can't execute a confirmation screen
                                                                                                                     if (mCurrentConfirmation == null)
                                                                                                                     {
                                                                                                                         //Reset queue so that user retrying the audit executes each confirmation screen from the beginning again after opening drawer
                                                                                                                         mAuditQueue = new Queue<AuditScreenObject>(mAuditsInExecutionOrder);

                                                                                                                         //Fire off the first confirmation screen
                                                                                                                         LaunchNextConfirmationPrompt();
                                                                                                                     }
                                                                                                                 }
                                                                                                                 else //Drawer is closed
                                                                                                                 {   //Update bool to track whether the drawer has been open and then closed
                                                                                                                     // Closing alone does not finish the audit.
                                                                                                                     // CheckForAllDrawersComplete still needs the
                                                                                                                     // detection data for this close.
                                                                                                                     mDrawerClosed = true;

                                                                                                                     //If we received a "drawer opened" or "assume confirm" event
                                                                                                                     if ((mCurrentConfirmation?.CanAssumeConfirm ?? false) && mAuditQueue.Count == 0)
                                                                                                                     {
                                                                                                                         //Close the dialog (expectation is that some other layer will launch the tray toss screen or do other follow-up work)
                                                                                                                         mCurrentConfirmation.Close();
                                                                                                                         // The confirmation is cleared before the check,
                                                                                                                         // because completion requires no active
                                                                                                                         // confirmation.
                                                                                                                         mCurrentConfirmation = null;
                                                                                                                         // If detection data already arrived, the audit can
                                                                                                                         // finish here; otherwise
                                                                                                                         // OnToolDetectionDataProcessed finishes it later.
                                                                                                                         CheckForAllDrawersComplete();
                                                                                                                     }
                                                                                                                 }
                                                                                                             }
                                                                                                            }, null);
        }

        /// <summary>
        /// Launches next Screen in the execution order, by default, otherwise loops from beginning;
        /// Exceptions are always a general user prompt, otherwise, we check for Tool Confirmation Screen
        /// or defaults to Audit CloseDrawer Confirm
        /// </summary>
        private void LaunchNextConfirmationPrompt()
        {
            // An empty queue means every confirmation for the open drawer is done, so the
            // confirmation is cleared and completion is checked.
            if (mAuditQueue.Count == 0)
            {
                // A null confirmation is what lets CheckForAllDrawersComplete finish and lets the
                // next drawer open rebuild the queue.
                mCurrentConfirmation = null;
                // This runs under the caller's lock. The lock is reentrant, so nesting from the
                // confirmation callbacks is allowed.
                CheckForAllDrawersComplete();
                return;
            }

            // Dequeue follows the order in mAuditsInExecutionOrder, one screen at a time, and each
            // callback advances to the next.
            AuditScreenObject currentAudit = mAuditQueue.Dequeue();
            // Earlier entries for this drawer are removed so a retried drawer does not save
            // duplicate event logs.
            currentAudit.Eventlogs.RemoveAll(x => x.Drawer == mDrawerStateChangedData.DrawerNumber);

            // The location type decides between per tool confirmation and whole drawer
            // confirmation for the same audit type.
            if (currentAudit.AuditType.IsIndividualToolConfirmation(mDeviceInfo.DeviceLocation.LocationType))
            {
                // The tool list is passed so the user confirms individual tools of the open
                // drawer.
                mCurrentConfirmation = new AuditToolConfirm(mDeviceInfo, evts =>
                                                                         {
                                                                             // The callback re-enters audit logic from the
                                                                             // confirmation screen, so it takes the same status
                                                                             // lock.
                                                                             lock (mDrawerAuditStatusLockObject)
                                                                             {
                                                                                 // A null or empty result adds nothing, but the chain
                                                                                 // still advances.
                                                                                 if (evts?.Count > 0)
                                                                                 {
                                                                                     // Logs are appended to the shared audit object and
                                                                                     // are saved only when the whole audit succeeds.
                                                                                     currentAudit.Eventlogs.AddRange(evts);
                                                                                 }

                                                                                 //Launch the next confirmation dialog
                                                                                 LaunchNextConfirmationPrompt();
                                                                             }
                                                                         }, 
                                                                    mDrawerStateChangedData.DrawerNumber, currentAudit.AuditType, ToolListManager.Tools);
            }
            else
            {
                // Assume confirm is passed only while the drawer is still open, the audit type
                // allows it, and this is the last queued screen.
                mCurrentConfirmation = new AuditDrawerConfirm(mDeviceInfo, evts =>
                                                                           {
                                                                               // The same lock and flow as the tool confirmation
                                                                               // are used, so either kind of screen advances the
                                                                               // queue the same way.
                                                                               lock (mDrawerAuditStatusLockObject)
                                                                               {
                                                                                   // A null or empty result adds nothing, but the chain
                                                                                   // still advances.
                                                                                   if (evts?.Count > 0)
                                                                                   {
                                                                                       // Logs are appended to the shared audit object and
                                                                                       // are saved only when the whole audit succeeds.
                                                                                       currentAudit.Eventlogs.AddRange(evts);
                                                                                   }

                                                                                   //Launch the next confirmation dialog
                                                                                   LaunchNextConfirmationPrompt();
                                                                               }
                                                                           }, 
                                                                    mDrawerStateChangedData.DrawerNumber, currentAudit.AuditType,
                                                                    !mDrawerClosed && //Assume confirm only applies if the drawer is already open
                                                                    currentAudit.AuditType.AssumeConfirmActive(mDeviceInfo.DeviceLocation.LocationType) &&
                                                                    mAuditQueue.Count() == 0 //Prevents exiting before all drawers are scanned if a misplaced tool check drawer is requested
                                                                   );
            }
            // Start runs last, after mCurrentConfirmation is set, so a drawer event during Start
            // sees the current screen.
            mCurrentConfirmation.Start();
        }

        /// <summary>
        /// Checks whether all the drawers being audited have been closed and have a set audit status
        /// We have to do two checks on each drawer because we need the drawer to be closed first,
        /// but also have the processing complete event to know if there were a set of changes
        /// </summary>
        private void CheckForAllDrawersComplete()
        {
            // The lock is reentrant. Callers already hold it, and it also guards direct calls.
            lock (mDrawerAuditStatusLockObject)
            {
                // Both flags are reset on every open, so this passes only after a close and
                // detection data that arrived after that open.
                if (mDrawerClosed && mIsToolDetectionDataProcessed)
                {
                    // If a tool was issued or returned, the drawer contents changed and it must be
                    // audited again.
                    if (mToolDetectionData?.ToolIssuedOrReturned ?? false)
                    {
                        // Detection data uses one based drawer numbers, so drawer 3 maps to index
                        // 2.
                        int drawer = mToolDetectionData.Drawer - 1;
                        HardwareMonitor.DrawerStates[drawer].IsGoodScan = false;
                        HardwareMonitor.DrawerStates[drawer].Refresh(); //Causes a couple extra refreshes, but makes drawer indicators and bad drawer sounds work
                        // The drawer's alert plays with the same index offset used in Activate.
                        base.Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolboxDrawer1Msg + drawer));
                        // Returning keeps the audit running until the user reopens and clears that
                        // drawer.
                        return;
                    }

                    // Success is never reported while a confirmation screen is still pending.
                    if (mCurrentConfirmation == null)
                    {
                        // If all drawers are good scans and normal audits are all complete;  Call finish
                        if (HardwareMonitor.DrawerStates.All(x => x.IsGoodScan))
                        {
                            // Event logs are saved only on this path, after every drawer scans
                            // good.
                            AuditFinished(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs cleanup actions on the Audit.  Invokes the supplier callback.  And sets the callback to null;
        /// to prevent further executions (since this method can be called to Cancel the screen as well)
        /// </summary>
        /// <param name="success">Set to true if the cleanup is following an audit successful completion (event/data saving)</param>
        private void AuditFinished(bool success)
        {
            // Cancel, the untrained check and completion may race, so the lock ensures only one
            // caller saves and invokes the callback.
            lock (mAllDrawersAuditedCallbackLockObject)
            {
                // A null callback means the audit already finished, or none was supplied, so
                // nothing is saved or invoked.
                if (mAllDrawersAuditedCallback != null)
                {
                    // Failed or cancelled audits discard their collected event logs.
                    if (success)
                    {
                        // All audits' logs are flattened and saved in one call, in execution
                        // order.
                        mDeviceInfo.SaveEventLogsToDatabase(mAuditsInExecutionOrder.SelectMany(x => x.Eventlogs).ToList());
                    }

                    // The callback is cleared after use, so a later cancel or completion only logs
                    // an error.
                    mAllDrawersAuditedCallback?.Invoke(success);
                    //Clear the callback variable so we don't call it twice
                    mAllDrawersAuditedCallback = null;
                }
                else
                {
                    // This branch is also reached when the constructor was given a null callback.
                    Log.Write(Log.Type.Error, "Already finished, skipping events/calback");
                }
            }
        }

        #endregion Audit Overlay Handlers

        //Cancel button command handler 
        public ICommand CancelCommand { get; }
        /// <summary>
        /// Forcibly cancels the audit and exits.  Cleans up open confirmation dialog.
        /// Calls audit finished callback indicating that the audit was not successful to invoke default process
        /// </summary>
        protected void CancelCommandExecute()
        {
            lock (mDrawerAuditStatusLockObject)
            {
                mCurrentConfirmation?.Close();
                mCurrentConfirmation = null;
            }
            // Cancel goes through the same finish path, so a cancel after completion only logs and
            // saves nothing.
            AuditFinished(false);
        }
    }
}
