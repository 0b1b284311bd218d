/*
 * Two view models, one for employees and one for locations, each pair a scheduled-reports editor
 * with a notifications editor for one selected object. Each constructor builds both children from
 * the same display-manager info and hooks their Changed events, so an edit in either child
 * re-raises the parent's Changed. Selection and creation calls are forwarded to both children, and
 * Dispose detaches the handlers before disposing the children.
 */
namespace ToolControlGUI.Subscriptions {
    using System;
    using ToolControlGUI.AdminClient;
    using ToolControlGUI.Subscriptions.Notifications;
    using ToolControlGUI.Subscriptions.ScheduledReports;
    using GuiShared;
    using ToolControlSystem.Enums;
    using Database.Getters;

    public class EmployeeSubscriptionsVM : IObjectEditorSubUI, IDisposable {
        public ScheduledReportsVM ScheduledReportsEditor {get;}
        public AbstractNotificationsVM NotificationsEditor {get;}
        public bool Show {get;}

        public EmployeeSubscriptionsVM(IDisplayManagerInfo info) {
            // Visibility comes from a capability check on the GUI type, while the location variant
            // below shows only in the admin client.
            this.Show = info.GuiType.SupportsSubscriptionEdit();
            // The query lambda picks reports whose receiving employee is the selected id; the two
            // flag sets here are employee-related, tool-related in the location variant.
            ScheduledReportsEditor = new ScheduledReportsVM(info, 
                (WcfScheduledReportGetter getter, System.Data.Common.DbConnection dbConnection, int sId) => getter.FilterByReceivingEmployeeId(sId), 
                ConditionLocations.Employees|ConditionLocations.Badges|ConditionLocations.EmployeeGroups,
                ConditionLocations.Setup|ConditionLocations.BadgeType|ConditionLocations.EmployeeFilter);
            // Without this subscription, report edits would not mark the owning editor as changed.
            ScheduledReportsEditor.Changed += this.OnChildEditorChanged;
            NotificationsEditor = new EmployeeNotificationsVM(info);
            NotificationsEditor.Changed += this.OnChildEditorChanged;
        }

        public void Dispose() {
            // Handlers are removed first, so a Changed raised while the children dispose no longer
            // reaches this object's listeners.
            ScheduledReportsEditor.Changed -= this.OnChildEditorChanged;
            NotificationsEditor.Changed -= this.OnChildEditorChanged;
            ScheduledReportsEditor.Dispose();
            NotificationsEditor.Dispose();
        }

        public event Action Changed;
        public event Action ConflictingUpdate;
        private void OnChildEditorChanged() => this.Changed?.Invoke();

        /// <summary>
        /// Both children get the same id and permission array, notifications first, then reports.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions) {
            this.NotificationsEditor.ChangeSelection(id, permissions);
            this.ScheduledReportsEditor.ChangeSelection(id, permissions);
        }
        public void CreateNew(int locationId, bool[] permissions) {
            this.NotificationsEditor.CreateNew(locationId, permissions);
            this.ScheduledReportsEditor.CreateNew(locationId, permissions);
        }
    }

    public class LocationSubscriptionsVM : IObjectEditorSubUI, IDisposable {
        public ScheduledReportsVM ScheduledReportsEditor {get;}
        public AbstractNotificationsVM NotificationsEditor {get;}
        public bool Show {get;}

        public LocationSubscriptionsVM(IDisplayManagerInfo info) {
            this.Show = info.GuiType == GuiTypes.AdminClient;
            ScheduledReportsEditor = new ScheduledReportsVM(info, 
                (WcfScheduledReportGetter getter, System.Data.Common.DbConnection dbConnection, int sId) => getter.FilterByLocationIncludeDescendants(sId), 
                ConditionLocations.Tools|ConditionLocations.ToolGroups|ConditionLocations.Cribs,
                ConditionLocations.ToolFilter);
            ScheduledReportsEditor.Changed += this.OnChildEditorChanged;
            NotificationsEditor = new LocationsNotificationsVM(info);
            NotificationsEditor.Changed += this.OnChildEditorChanged;
        }


        /// <summary>
        /// Same teardown order as the employee variant: detach, then dispose.
        /// </summary>
        public void Dispose() {
            ScheduledReportsEditor.Changed -= this.OnChildEditorChanged;
            NotificationsEditor.Changed -= this.OnChildEditorChanged;
            ScheduledReportsEditor.Dispose();
            NotificationsEditor.Dispose();
        }

        public event Action Changed;
        public event Action ConflictingUpdate;
        private void OnChildEditorChanged() => this.Changed?.Invoke();

        public void ChangeSelection(int id, bool[] permissions) {
            this.NotificationsEditor.ChangeSelection(id, permissions);
            this.ScheduledReportsEditor.ChangeSelection(id, permissions);
        }
        public void CreateNew(int locationId, bool[] permissions) {
            this.NotificationsEditor.CreateNew(locationId, permissions);
            this.ScheduledReportsEditor.CreateNew(locationId, permissions);
        }
    }
}
