/*
 * Turns one WcfNotificationUpdate into a row of readable text for the subscriptions screen. The
 * constructor resolves the source location, the destination employee and the group to display
 * names. It also turns the e-mail and text status arrays into newline-separated localized names,
 * all through the caller's connection. The original notification is kept so that GetHotLinkOptions
 * can offer jump links by id for a single selected row.
 */
using Database;
using Database.DisplayClasses;
using Database.Getters;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public class NotificationDisplay : Common.NotifyPropertyChangedBase, IScreenObject, IHotLinkListProvider
    {
        /// <summary>
        /// Holds the raw ids that the hot links need, which the display strings no longer carry.
        /// </summary>
        private WcfNotificationUpdate mOriginalNotification;
        public WcfNotificationUpdate OriginalNotification
        {
            get { return mOriginalNotification; }
            set
            {
                mOriginalNotification = value;
                OnPropertyChanged("OriginalNotification");
            }
        }

        #region IScreenObject
        /// <summary>
        /// Not set by the constructor, so it stays 0 until a caller assigns it.
        /// </summary>
        public int Id { get; set; }
        #endregion

        public string DisplayName { get; set; }
        public string SourceLocation { get; set; }
        public string EmployeeName { get; set; }
        public string GroupName { get; set; }
        public bool EmailAllStatuses { get; set; }
        public bool EmailAlerts { get; set; }
        public string EmailEvents { get; set; }
        public bool TextAllStatuses { get; set; }
        public bool TextAlerts { get; set; }
        public string TextEvents { get; set; }
        /// <summary>
        /// Left at false by the constructor; callers set it.
        /// </summary>
        public bool CanEdit { get; set; }

        /// <summary>
        /// Every lookup uses the supplied connection, which the constructor neither opens nor
        /// disposes.
        /// </summary>
        public NotificationDisplay(WcfNotificationUpdate notification, DbConnection connection)
        {
            mOriginalNotification = notification;
            SourceLocation = new WcfLocationGetter(connection).GetByPrimaryKey(notification.SourceLocationId).DisplayName;
            // A null destination id gives a null name and skips the lookup, so an employee-only
            // subscription has GroupName null.
            EmployeeName = notification.DestEmployeeId != null ? new WcfEmployeeGetter(connection).GetByPrimaryKey((int)notification.DestEmployeeId).DisplayName : null;
            GroupName = notification.DestGroupId != null ? new WcfGroupGetter(connection).GetByPrimaryKey((int)notification.DestGroupId).DisplayName : null;
            EmailAllStatuses = notification.EmailAllStatuses;
            EmailAlerts = notification.EmailAlerts;
            EmailEvents = LocalizeStatusToString(notification.EmailEvents, connection);
            TextAllStatuses = notification.TextAllStatuses;
            TextAlerts = notification.TextAlerts;
            TextEvents = LocalizeStatusToString(notification.TextEvents, connection);
        }

        /// <summary>
        /// Loads every status type on each call, which happens twice per constructed row. Each
        /// status must match an Id in that list, otherwise First throws InvalidOperationException.
        /// </summary>
        private static string LocalizeStatusToString(ToolStatuses[] statuses, DbConnection connection)
        {
            List<WcfStatusType> statusList = new WcfStatusTypeGetter(connection).GetAll();
            // For statuses whose ids map to "Alert" and "Idle" the result is "Alert\nIdle". A null
            // or empty array gives an empty string.
            return statuses != null && statuses.Length != 0 ? string.Join("\n", statuses.Select(st => statusList.Where(x => (x.Id == (int)st)).First().NameText)) : string.Empty;
        }

        /// <summary>
        /// Multi-selection returns an empty list. Single selection gives the employee link, then
        /// the group link, each only if set, and then the location link.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> list = new List<HotLinkOption>();

            if (isSingleSelection)
            {
                if (OriginalNotification.DestEmployeeId != null)
                {
                    list.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, (int)OriginalNotification.DestEmployeeId));
                }
                if (OriginalNotification.DestGroupId != null)
                {
                    list.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, (int)OriginalNotification.DestGroupId));
                }
                // Always added for a single selection. The source location id is passed twice.
                list.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, OriginalNotification.SourceLocationId, OriginalNotification.SourceLocationId));
            }
            return list;
        }
    }
}
