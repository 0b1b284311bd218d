/*
 * Backs an overlay that lets an administrator see, edit or remove the two dashboard customizations
 * for the current GUI type: one tied to the employee and one tied to the location. The constructor
 * loads both through Refresh and checks once in the database whether the current employee may edit
 * GUIs at the root location. It then builds four commands whose CanExecute depends on that check
 * and on which customizations exist. Edits are handed off by publishing a hot-link navigation
 * event, while removals send a delete update to the service and publish a customization update
 * event. A customizations-refreshed event reloads both fields until Dispose unsubscribes.
 */
using System;
using System.Windows.Input;
using Common;
using Database;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    public class AdminDashboardCustomEditorVM : AbstractMainEditorVM, IStandardOverlayContent
    {
        #region Interface

        /// <summary>
        /// Set once at construction from the customization manager's answer for this GUI type.
        /// </summary>
        public bool SupportsEmployeeCustomization { get; }

        public ICommand RemoveUserCustomizationCommand { get; }
        public ICommand EditUserCustomizationCommand { get; }
        public ICommand RemoveLocationCustomizationCommand { get; }
        public ICommand EditLocationCustomizationCommand { get; }
        public int DashboardRefreshDelaySeconds { get; }

        #endregion

        #region Members

        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Guards the paired reload of both customizations in Refresh, which runs from the
        /// constructor and from the refresh event.
        /// </summary>
        private object mRefreshLock = new object();

        /// <summary>
        /// Null means no customization of that kind exists, which disables the matching Remove
        /// command and makes Edit navigate with id -1.
        /// </summary>
        private WcfCustomization mEmployeeCustom;
        private WcfCustomization mLocationCustom;
        #endregion

        #region Properties

        public string Title { get; } = EnumStrings.HotLinkTargetTypes_DashboardTab + ": " + GUIStrings.Custom;
        public bool CanFinish { get; } = true;
        public bool CanCancel { get; } = true;

        #endregion

        #region Events

        public event Action UpdateInfoRequested;

        #endregion

        #region Construction and Destruction

        public AdminDashboardCustomEditorVM(IDisplayManagerInfo info)
            : base(info, PrincipalPermissions.AlwaysHavePermissions, true)
        {
            mInfo = info;
            DashboardRefreshDelaySeconds = ServicePreferences.CoerceDashboardRefreshDelaySeconds(mInfo.ServiceInfo.DashboardRefreshDelaySeconds);
            SupportsEmployeeCustomization = CustomizationManager.SupportsEmployeeCustomization(mInfo.GuiType);

            // Computed once here and captured by the command lambdas, so a later permission change
            // is not seen by this instance.
            bool canEditLocation = false;
            using (var c = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                c.Open();
                var loctreeDb = new Database.Update.LocationTreeDb(c);
                // Checked against the root location, so the employee needs EditGuis at the top of
                // the location tree to edit or remove the location customization.
                canEditLocation = loctreeDb.PermissionCheck(Info.CurrentEmployee.Id, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, Permissions.EditGuis);
            }
            // Loads both customizations before the commands are built, so their CanExecute checks
            // start from current data.
            Refresh();

            EditUserCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.EditUserCustomizationCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => EditUserCustomizationCommandExecute(),
            };

            EditLocationCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.EditLocationCustomizationCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => canEditLocation,
                ExecuteDelegate = x => EditLocationCustomizationCommandExecute(),
            };

            RemoveUserCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.RemoveUserCustomizationCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => mEmployeeCustom != null,
                ExecuteDelegate = x => RemoveUserCustomizationCommandExecute(),
            };

            RemoveLocationCustomizationCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.RemoveLocationCustomizationCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => canEditLocation && mLocationCustom != null,
                ExecuteDelegate = x => RemoveLocationCustomizationCommandExecute(),
            };

            // The handler is marshalled to the UI thread; Dispose removes this subscription.
            mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Subscribe(OnCustomizationsRefreshed, Common.EventAggregator.Events.ThreadOption.UIThread, true);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<CustomizationsRefreshedEvent>().Unsubscribe(OnCustomizationsRefreshed);
            base.Dispose();
        }

        #endregion

        #region Event Handlers

        void OnCustomizationsRefreshed(object a)
        {
            Log.Write("Customizations refreshed ... refreshing");
            Refresh();
        }

        #endregion

        #region Helpers

        private void Refresh()
        {
            lock (mRefreshLock)
            {
                // The boolean selects the target: true for the employee's dashboard, false for the
                // location's.
                mEmployeeCustom = mInfo.CustomizationOptions.GetTargetSerializedDashboard(mInfo.GuiType, true);
                mLocationCustom = mInfo.CustomizationOptions.GetTargetSerializedDashboard(mInfo.GuiType, false);
            }
        }

        /// <summary>
        /// Launches a message overlay and returns false when there is no service interface, so each
        /// edit and remove action stops before publishing or sending anything.
        /// </summary>
        private bool HasServiceConnectionCheck()
        {
            if (mInfo.ServiceInterface == null)
            {
                new MessageOverlayVM(GUIStrings.ServiceConnectionRequired, mInfo).Launch();
                return false;
            }
            return true;
        }

        private void RemoveUserCustomizationCommandExecute()
        {
            if (mEmployeeCustom != null && HasServiceConnectionCheck())
            {
                var update = new WcfCustomizationUpdate() { Customization = mEmployeeCustom, Delete = true };
                SendUpdateToService(update);
                // Cleared locally right after the delete is sent, so the Remove command disables
                // without waiting for a refresh event.
                mEmployeeCustom = null;
            }
        }

        private void SendUpdateToService(WcfCustomizationUpdate update)
        {
            new CustomizationGuiUpdater(update).SendUpdateToService(mInfo);
            // After the update is sent, listeners are notified with -1 as the payload.
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Publish(-1);
        }

        private void EditUserCustomizationCommandExecute()
        {
            if (HasServiceConnectionCheck())
            {
                // Editing is delegated to navigation: the hot link carries the existing
                // customization id, or -1 when there is none, plus true, the same employee flag
                // used in Refresh.
                mInfo.EventManager.GetEvent<HotLinkRequestEvent>().Publish(new DashboardHotLinkNavigationInfo(mEmployeeCustom?.ID ?? -1, "employee dashboard edit", true));
            }
        }

        private void RemoveLocationCustomizationCommandExecute()
        {
            if (mLocationCustom != null && HasServiceConnectionCheck())
            {
                var update = new WcfCustomizationUpdate() { Customization = mLocationCustom, Delete = true };
                SendUpdateToService(update);
                mLocationCustom = null;
            }
        }

        private void EditLocationCustomizationCommandExecute()
        {
            if (HasServiceConnectionCheck())
            {
                // Same navigation as the employee edit, with the location customization id or -1
                // and false for the location target.
                mInfo.EventManager.GetEvent<HotLinkRequestEvent>().Publish(new DashboardHotLinkNavigationInfo(mLocationCustom?.ID ?? -1, "location dashboard edit", false));
            }
        }

        /// <summary>
        /// This overlay has no selectable items, so the base editor's item, update and delete or
        /// restore hooks all throw NotSupportedException.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The overlay holds no pending changes, so finishing and cancelling are always allowed and
        /// do nothing else.
        /// </summary>
        public bool FinishRequest()
        {
            return true;
        }

        public bool CancelRequest()
        {
            return true;
        }

        #endregion
    }
}
