/*
 * Base view model for editors of the shared service parameters. It checks the employee's edit
 * permission once at construction. It loads the current parameters from the database into the
 * subclass through RefreshDisplay, and reloads them whenever a ServiceParametersUpdateEvent
 * arrives, unless unsaved edits should be kept. Subclasses supply the permission, the reload
 * policy, how to show the parameters and how to build the outgoing update.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Data.Common;
using System.Windows;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.EventLog.EventLog;

namespace ToolControlGUI.Parameters
{
    public abstract class AbstractServiceParametersEditorVM : AbstractMainEditorVM
    {
        private bool mCanEditInfo;
        /// <summary>
        /// Reports whether the owning parent editor holds unsaved changes; checked together with
        /// this editor's own IsChanged before an incoming update overwrites the display.
        /// </summary>
        private Func<bool> mGetParentIsChangedCallback;

        protected abstract Permissions CanEditPermission { get; }
        protected abstract bool DiscardUserEditsOnUpdate { get; }
        protected abstract void RefreshDisplay(WcfServiceParameters serviceParams);
        protected abstract WcfServiceParameters GetUpdate();

        public bool CanEditInfo
        {
            get => this.mCanEditInfo;
            set
            {
                this.mCanEditInfo = value;
                this.OnPropertyChanged();
            }
        }

        protected AbstractServiceParametersEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
            : base(info, 0, true) // No DAL cache
        {
            mGetParentIsChangedCallback = isChangedCallback;

            // Edit rights are checked once, at ROOT_LOCATION_ID, against the subclass's
            // CanEditPermission, so later permission changes are not picked up by this instance.
            using (var readOnlyConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                readOnlyConnection.Open();
                this.CanEditInfo = new Database.Update.LocationTreeDb(readOnlyConnection).PermissionCheck(Info.CurrentEmployee.Id, ROOT_LOCATION_ID, CanEditPermission);
            }

            // Updates arrive on a background thread; Dispose must run to remove this subscription.
            Info.EventManager.GetEvent<ServiceParametersUpdateEvent>().Subscribe(OnSettingsUpdate, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<ServiceParametersUpdateEvent>().Unsubscribe(OnSettingsUpdate);

            base.Dispose();
        }

        protected virtual void OnSettingsUpdate(WcfServiceParameters update) => RefreshFromUpdate();

        private void RefreshFromUpdate()
        {
            // Reloads when the parent or this editor has no unsaved changes. When both do, it
            // reloads only if the subclass discards edits, after warning the user; otherwise the
            // edits stay and the update is not shown.
            if (!mGetParentIsChangedCallback() || !this.IsChanged)
                ClearChanges();
            else if (DiscardUserEditsOnUpdate)
            {
                new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                ClearChanges();
            }
        }

        public override void ClearChanges() => RefreshDisplay();

        protected void RefreshDisplay()
        {
            using (var readOnlyConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                readOnlyConnection.Open();
                RefreshDisplay((new ServiceParametersDb(readOnlyConnection)).GetServiceParameters());
            }

            // Reset after loading so freshly read values don't count as user edits; the empty
            // property name then asks bindings to re-read every property.
            this.IsChanged = false;
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The update is built synchronously and handed straight to the callback.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback) => callback.Invoke(new ServiceParameterGuiUpdater(GetUpdate()));
    }
}
