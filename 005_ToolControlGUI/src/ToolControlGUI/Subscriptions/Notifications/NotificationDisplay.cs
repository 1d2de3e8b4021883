/*
 * Read-only display row for one notification subscription. The constructor keeps the original
 * WcfNotificationUpdate and uses the given open connection to turn its ids into names and its
 * event arrays into newline-separated status names. GetHotLinkOptions later builds menu links from
 * the ids of the kept original, not from the display strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using System.Collections.Generic;

using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.Getters;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControl.Database.Update;


namespace ToolControlGUI.Subscriptions.Notifications
{
    public class NotificationDisplay : NotifyPropertyChangedBase, ToolControlSystem.Interfaces.IScreenObject, I_IdObject, IHotLinkListProvider
    {
        /// <summary>
        /// The constructor sets this field directly, so no change event fires during construction.
        /// </summary>
        private ToolControlSystem.Wcf.WcfNotificationUpdate mOriginalNotification;
        public ToolControlSystem.Wcf.WcfNotificationUpdate OriginalNotification
        {
            get { return mOriginalNotification; }
            set
            {
                mOriginalNotification = value;
                OnPropertyChanged("OriginalNotification");
            }
        }

        public int Id { get; set; }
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
        public bool CanEdit { get; set; }

        /// <summary>
        /// The connection must already be open; every lookup here runs on it.
        /// </summary>
        public NotificationDisplay(ToolControlSystem.Wcf.WcfNotificationUpdate notification, DbConnection connection)
        {
            this.mOriginalNotification = notification;
            

            SourceLocation = new WcfLocationGetter(connection).GetByPrimaryKey(notification.SourceLocationId).DisplayName;
            // A null employee or group id leaves that name null without querying.
            EmployeeName = notification.DestEmployeeId == null ? null : new WcfEmployeeGetter(connection).GetByPrimaryKey(notification.DestEmployeeId.Value).DisplayName;
            GroupName = notification.DestGroupId == null ? null : new WcfGroupGetter(connection).GetByPrimaryKey(notification.DestGroupId.Value).DisplayName;
            EmailAllStatuses = notification.EmailAllStatuses;
            EmailAlerts = notification.EmailAlerts;
            // Each call to LocalizeStatusToString reloads every status type, so building one row
            // loads them twice.
            EmailEvents = LocalizeStatusToString(notification.EmailEvents, connection);
            TextAllStatuses = notification.TextAllStatuses;
            TextAlerts = notification.TextAlerts;
            TextEvents = LocalizeStatusToString(notification.TextEvents, connection);
        }

        private static string LocalizeStatusToString(ToolControlSystem.Enums.ToolStatuses[] statuses, DbConnection connection)
        {
            // Loaded before the empty check, so even a null or empty array costs a query.
            var statusList = new WcfStatusTypeGetter(connection).GetAll();

            if (statuses !=null && statuses.Length > 0)
            {
                // Names follow the order of the input array and are joined by newlines. For
                // statuses [2, 5], the result is the NameText of type 2, a line break, then that
                // of type 5. First throws InvalidOperationException if a status has no matching
                // type. Null or empty input returns an empty string.
                return string.Join("\n", statuses.Select(st => statusList.Where(x => x.Id == (int)st).First().NameText));
            }

            return string.Empty;
        }

        public List<ToolControlSystem.DisplayClasses.HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<ToolControlSystem.DisplayClasses.HotLinkOption>();
            // A multi-selection gets an empty list. A single selection gets an employee link and a
            // group link for each id that is set, and always a link to the source location.
            if (isSingleSelection)
            {
                if (OriginalNotification.DestEmployeeId != null)
                {
                    options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Object, HotLinkObjectTypes.Employee, OriginalNotification.DestEmployeeId.Value));
                }
                if (OriginalNotification.DestGroupId != null)
                {
                    options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Object, HotLinkObjectTypes.Group, OriginalNotification.DestGroupId.Value));
                }
                options.Add(new ToolControlSystem.DisplayClasses.HotLinkOption(HotLinkMenuGroupTypes.Object, HotLinkObjectTypes.Location, OriginalNotification.SourceLocationId, OriginalNotification.SourceLocationId));
            }

            return options;
        }
    }
}
