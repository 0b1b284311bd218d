/*
 * Builds the editor for one personal tool, shown as the content of a standard overlay.
 * LoadDataFromService fetches the tool and any in-process record from the service, decides whether
 * the current employee may edit it, loads status types if none were passed, and then builds the
 * editor. Any property change on the tool sets CanFinish; FinishRequest then saves the tool
 * through PersonalToolGuiUpdater and hands the saved copy to the optional callback. The
 * complete-process and delete commands ask for confirmation first. FinishedCallback is set only by
 * LaunchInOverlay, so a delete closes the overlay only when the editor was launched that way.
 */
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.PersonalTools
{
    /// <summary>
    /// Serves as overlay content: CanFinish, FinishRequest and CancelRequest drive the overlay's
    /// buttons, and Dispose detaches the change handler from the edited tool.
    /// </summary>
    public class PersonalToolsEditorVM : NotifyPropertyChangedBase, IStandardOverlayContent, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly List<WcfStatusType> mStatusTypes;
        /// <summary>
        /// The tool being edited; it is replaced by a fresh copy from the service after its process
        /// is completed.
        /// </summary>
        private WcfPersonalTool mPersonalTool;
        private WcfToolInProcess mToolInProcess;
        private bool mIsInProcess;
        private readonly Action<WcfPersonalTool> mSavedCallback;

        public bool CreatingTool { get; }

        public event Action UpdateInfoRequested;

        public WcfPersonalTool PersonalTool
        {
            get { return mPersonalTool; }
            // Moves the change handler from the old tool to the new one, so edits to a tool that
            // was replaced no longer mark this editor as having unsaved changes.
            private set
            {
                if (mPersonalTool != null)
                    RemovePropertyChangeHandler(mPersonalTool);
                mPersonalTool = value;
                if (mPersonalTool != null)
                { AddPropertyChangeHandler(mPersonalTool, () => CanFinish = true); }
                OnPropertyChanged("PersonalTool");
                OnPropertyChanged("StatusesDisplayString");
            }
        }

        public string StatusesDisplayString
        {
            get
            {
                // Maps each status to the first status type with the same Id and joins the names;
                // statuses 1 and 3 with types named "A" and "B" give "A, B". Every status needs a
                // matching type, because First throws when none matches.
                return string.Join(", ", PersonalTool.Statuses.Select(s => mStatusTypes.First(st => st.Id == (int)s).NameText));
            }
        }

        public WcfToolInProcess ToolInProcess
        {
            get { return mToolInProcess; }
            // A null value means the tool is not in process, and IsInProcess follows that; this is
            // what enables or disables Delete.
            set
            {
                mToolInProcess = value;
                OnPropertyChanged("ToolInProcess");
                IsInProcess = value != null;
            }
        }

        public bool IsInProcess
        {
            get { return mIsInProcess; }
            set
            {
                if (mIsInProcess != value)
                {
                    mIsInProcess = value;
                    OnPropertyChanged("IsInProcess");
                }
            }
        }

        /// <summary>
        /// Fixed at construction, and it gates both the complete and delete commands.
        /// </summary>
        public bool CanEditInfo { get; }

        #region "Public Static Factory Methods"
        /// <summary>
        /// Returns null when the service returns no tool for the id; otherwise it returns an editor
        /// whose edit rights were worked out here.
        /// </summary>
        public static PersonalToolsEditorVM LoadDataFromService(IDisplayManagerInfo info, int personalToolId, List<WcfStatusType> statusTypes = null, Action<WcfPersonalTool> savedCallback = null)
        {
            WcfPersonalTool personalTool = null;
            WcfToolInProcess tip = null;
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.PersonalTools_Startup_PersonalToolGetSucceeded
            , () =>
            {
                personalTool = info.ServiceInterface.GetPersonalTool(personalToolId);
                if (personalTool != null)
                {
                    // The in-process record is looked up only for a tool that exists.
                    tip = info.ServiceInterface.GetToolInProcessByPersonalToolId(personalToolId);
                }
            });

            if (personalTool == null) { return null; }

            var canEditInfo = false;
            // The owner of a tool that is not in process may edit it without a permission check.
            // Status types then come from the database only if none were passed and a connection
            // string exists.
            if (tip == null && info.CurrentEmployee.Id == personalTool.OwnerId)
            {
                canEditInfo = true;
                if (statusTypes == null && info.DbConnectionString != null)
                {
                    using (var conn = Database.DalFactory.GetDbConnection(info.DbConnectionString))
                    {
                        conn.Open();
                        statusTypes = new Database.Getters.WcfStatusTypeGetter(conn).GetAll();
                    }
                }
            }
            else if (info.DbConnectionString != null)
            {
                using (var conn = Database.DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    var locDb = new Database.Update.LocationTreeDb(conn);
                    // The location checked is the in-process record's location; failing that, the
                    // owner's home location; failing that, the root location. The three
                    // permissions are combined into one flag value.
                    canEditInfo = locDb.PermissionCheck(info.CurrentEmployee.Id, tip?.LocationId ?? (new Database.Getters.WcfEmployeeGetter(conn).GetByPrimaryKey(personalTool.OwnerId)?.HomeLocationId ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID), Permissions.DeviceAdminPerform | Permissions.EmployeeGiveToolPerform | Permissions.ToolStatusUpdatePerform);
                    // Status types are loaded here when the caller did not pass them. The owner
                    // shortcut loads them the same way.
                    if (statusTypes == null)
                    {
                        var stGetter = new Database.Getters.WcfStatusTypeGetter(conn);
                        statusTypes = stGetter.GetAll();
                    }
                }
            }

            return new PersonalToolsEditorVM(info, personalTool, canEditInfo, tip, statusTypes, savedCallback);
        }
        #endregion

        #region "Constructors"
        /// <summary>
        /// Creates a new, unsaved tool with Id -1 for the given owner. It is always editable and
        /// never in process, and CreatingTool keeps Delete disabled.
        /// </summary>
        public PersonalToolsEditorVM(IDisplayManagerInfo info, int ownerId, string ownerDisplayName, List<WcfStatusType> statusTypes, Action<WcfPersonalTool> savedCallback = null)
            : this(info, new WcfPersonalTool() { Id = -1, OwnerId = ownerId, OwnerDisplayName = ownerDisplayName }, true, null, statusTypes, savedCallback)
        { CreatingTool = true; }

        public PersonalToolsEditorVM(IDisplayManagerInfo info, WcfPersonalTool personalTool, bool canEditInfo, WcfToolInProcess toolInProcess, List<WcfStatusType> statusTypes, Action<WcfPersonalTool> savedCallback = null)
        {
            mInfo = info;
            mStatusTypes = statusTypes;
            // mStatusTypes is assigned before this setter runs, so StatusesDisplayString can be
            // resolved when the setter raises its notification.
            PersonalTool = personalTool;

            CanEditInfo = canEditInfo;

            ToolInProcess = toolInProcess;

            mSavedCallback = savedCallback;

            //Commands
            //Order Buttons
            CompleteProcessCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.PersonalTools_CompleteProcessExecute, HandlerType.DisplayOverlay, true)
            { CanExecuteDelegate = x => CanCompleteProcessCommandExecute(), ExecuteDelegate = x => CompleteProcessCommandExecute() };

            DeleteToolCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.Permission_ShowHidePersonalToolVAR_Execute, HandlerType.DisplayOverlay, true)
            { CanExecuteDelegate = x => CanDeleteToolCommandExecute(), ExecuteDelegate = x => DeleteToolCommandExecute() };

        }
        #endregion

        public void Dispose()
        {
            RemovePropertyChangeHandler(mPersonalTool);
        }

        #region "IStandardOverlayContent Implementation"
        /// <summary>
        /// Set to true by any property change on the tool and back to false after a successful
        /// save.
        /// </summary>
        public bool CanFinish { get; private set; }

        public bool FinishRequest()
        {
            return SaveChanges();
        }

        public bool CanCancel
        {
            get { return true; }
        }

        public bool CancelRequest()
        {
            //no validation here
            return true;
        }

        /// <summary>
        /// Sends this one tool as an update (flag false, where delete passes true), then passes the
        /// first entry of updater.Update to the callback. success becomes true only if the update
        /// and the callback run without throwing.
        /// </summary>
        private bool SaveChanges()
        {
            var success = false;
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                var updater = new PersonalToolGuiUpdater(new List<WcfPersonalTool>() { PersonalTool }, false);
                updater.SendUpdateToService(mInfo);

                mSavedCallback?.Invoke(updater.Update.First());
                success = true;
                CanFinish = false;
            }, ConditionLocations.PersonalTools_SaveChangesExecute_UpdateGetSucceeded);

            return success;
        }
        #endregion


        #region "Command Implementations"
        // Order Buttons
        public ICommand CompleteProcessCommand { get; }

        private bool CanCompleteProcessCommandExecute()
        {
            return CanEditInfo;
        }

        private void CompleteProcessCommandExecute()
        {
            // First confirmation; a yes moves on to the unsaved-changes check before anything is
            // sent.
            new DialogOverlayVM(LocalizedText.GUIStrings.AreYouSure, mInfo, mInfo.ErrorHandlerFactory.Get<bool>(answer =>
            {
                if (answer) { CheckForUnsavedChangesBeforeComplete(); }
            }, ConditionLocations.PersonalTools_CompleteProcessExecute_WarningAnswered)).Launch();
        }

        /// <summary>
        /// If there are unsaved edits, the user chooses: yes saves and then completes, no cancels
        /// the whole completion. With no unsaved edits, completion runs at once.
        /// </summary>
        private void CheckForUnsavedChangesBeforeComplete()
        {
            if (CanFinish)
            {
                new DialogOverlayVM(LocalizedText.GUIStrings.UnsavedChangesWarning + " " + LocalizedText.GUIStrings.SavePrompt, mInfo, mInfo.ErrorHandlerFactory.Get<bool>(answer =>
                {
                    if (answer)
                    {
                        SaveChanges();
                        CompleteProcess_Execute();
                    }
                    else
                    {
                        new MessageOverlayVM(LocalizedText.GUIStrings.Cancelled, mInfo).Launch();
                    }
                }, ConditionLocations.PersonalTools_CompleteProcessExecute_UnsavedChangesAnswered)).Launch();
            }
            else
            {
                CompleteProcess_Execute();
            }
        }

        private void CompleteProcess_Execute()
        {
            mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.PersonalTools_CompleteProcessExecute_ProcessesCompleted, () =>
            {
                // Completes the process for this tool's id alone. It then reloads the tool, which
                // passes through the PersonalTool setter and moves the change handler to the
                // reloaded tool.
                mInfo.ServiceInterface.CompleteToolProcesses(null, new List<int>() { PersonalTool.Id }, mInfo.GuiType.IsInDevicesTable());
                PersonalTool = mInfo.ServiceInterface.GetPersonalTool(PersonalTool.Id);
            });

            // The tool is cleared as in-process after the completion call above, which throws on
            // failure; this also re-enables Delete.
            ToolInProcess = null;

            new MessageOverlayVM(LocalizedText.GUIStrings.Success, mInfo).Launch();
        }

        // Delete Tool
        public ICommand DeleteToolCommand { get; }

        private bool CanDeleteToolCommandExecute()
        {
            // Delete needs edit rights, a tool that is not in process, and a tool that already
            // exists on the service.
            return CanEditInfo && !IsInProcess && !CreatingTool;
        }

        private void DeleteToolCommandExecute()
        {
            new DialogOverlayVM(LocalizedText.GUIStrings.AreYouSure, mInfo, mInfo.ErrorHandlerFactory.Get<bool>(answer =>
            {
                if (answer)
                {
                    mInfo.ErrorHandlerFactory.Invoke(() =>
                    {
                        // The true flag sends the tool as a delete. FinishedCallback then closes
                        // the overlay, but only if LaunchInOverlay set it.
                        var updater = new PersonalToolGuiUpdater(new List<WcfPersonalTool>() { PersonalTool }, true);
                        updater.SendUpdateToService(mInfo);
                        FinishedCallback?.Invoke();
                    }, ConditionLocations.Permission_ShowHidePersonalToolVAR_Execute_WarningAnswered);
                }
            }, ConditionLocations.Permission_ShowHidePersonalToolVAR_Execute_WarningAnswered)).Launch();
        }
        #endregion

        #region "Overlay"
        public System.Action FinishedCallback { get; set; }
        /// <summary>
        /// FinishedCallback is assigned after Launch, so once the overlay is open a delete can
        /// close it through its FinishCommand.
        /// </summary>
        public void LaunchInOverlay()
        {
            var overlay = new StandardOverlayVM(mInfo, LocalizedText.GUIStrings.Editing + ": " + LocalizedText.GUIStrings.PersonalTool, this);
            overlay.Launch();
            FinishedCallback = () => overlay.FinishCommand.Execute(null);
        }
        #endregion
    }
}
