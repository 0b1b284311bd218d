/*
 * Groups a scheduled-reports editor and a notifications editor for one group into a single
 * sub-editor. Both children receive every selection and create call, notifications first. Either
 * child's Changed is forwarded as this object's Changed. Dispose detaches those handlers before
 * disposing the children. Show reflects whether the GUI type supports subscription editing.
 */
using System;
using Database.Getters;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupSubscriptionsVM : IObjectEditorSubUI
    {
        public ScheduledReportsVM ScheduledReportsEditor { get; }

        public AbstractNotificationsVM NotificationsEditor { get; }

        public bool Show { get; }

        public GroupSubscriptionsVM(IDisplayManagerInfo info)
        {
            Show = info.GuiType.SupportsSubscriptionEdit();
            // The filter lambda limits the reports to those whose destination is the selected
            // group id.
            ScheduledReportsEditor = new ScheduledReportsVM(info,
                (WcfScheduledReportGetter getter, System.Data.Common.DbConnection dbConnection, int sId) => getter.FilterByDestinationGroupId(sId),
                ConditionLocations.ScheduledReportsManager,
                ConditionLocations.GroupForm);
            ScheduledReportsEditor.Changed += OnChildEditorChanged;

            NotificationsEditor = new GroupNotificationsVM(info);
            NotificationsEditor.Changed += OnChildEditorChanged;
        }

        public void Dispose()
        {
            ScheduledReportsEditor.Changed -= OnChildEditorChanged;
            NotificationsEditor.Changed -= OnChildEditorChanged;

            ScheduledReportsEditor.Dispose();
            NotificationsEditor.Dispose();
        }

        /// <summary>
        /// Fires every time either child raises Changed; there is no once-only flag here, unlike
        /// the other group sub-editors.
        /// </summary>
        public event Action Changed;

        public event Action ConflictingUpdate;

        private void OnChildEditorChanged()
        {
            Changed?.Invoke();
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            NotificationsEditor.ChangeSelection(id, permissions);
            // Only the id and permissions are passed along; each child loads its own data.
            ScheduledReportsEditor.ChangeSelection(id, permissions);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            NotificationsEditor.CreateNew(locationId, permissions);
            ScheduledReportsEditor.CreateNew(locationId, permissions);
        }
    }
}
