/*
 * Groups two child editors for one employee, scheduled reports whose destination is that employee
 * and the employee's notifications, behind the object editor sub-UI interface. Selection changes
 * and new-object creation are passed to both children, notifications first, and a change in either
 * child is raised as this object's Changed event. Show depends only on whether the GUI type
 * supports subscription editing.
 */
using System;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Subscriptions.Notifications;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Subscriptions
{
    //  The scheduled reports sent to the selected employee and the notifications it receives
    public class EmployeeSubscriptionsVM : IObjectEditorSubUI, IDisposable
    {
        public ScheduledReportsVM ScheduledReportsEditor { get; }
        public AbstractNotificationsVM NotificationsEditor { get; }

        public bool Show { get; }

        public event Action Changed;
        public event Action ConflictingUpdate;

        public EmployeeSubscriptionsVM(IDisplayManagerInfo info)
        {
            Show = info.GuiType.SupportsSubscriptionEdit();
            ScheduledReportsEditor = new ScheduledReportsVM(info,
                (getter, dbConnection, sId) => getter.FilterByDestinationEmployeeId(sId),
                ConditionLocations.EmployeeOnReportEditConfirm);
            ScheduledReportsEditor.Changed += OnChildEditorChanged;

            NotificationsEditor = new EmployeeNotificationsVM(info);
            NotificationsEditor.Changed += OnChildEditorChanged;
        }

        public void Dispose()
        {
            // Handlers are removed before the children are disposed, so nothing raised during
            // disposal reaches Changed.
            ScheduledReportsEditor.Changed -= OnChildEditorChanged;
            NotificationsEditor.Changed -= OnChildEditorChanged;
            ScheduledReportsEditor.Dispose();
            NotificationsEditor.Dispose();
        }

        private void OnChildEditorChanged()
        {
            Changed?.Invoke();
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            NotificationsEditor.ChangeSelection(id, permissions);
            ScheduledReportsEditor.ChangeSelection(id, permissions);
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            NotificationsEditor.CreateNew(homeLocationId, permissions);
            ScheduledReportsEditor.CreateNew(homeLocationId, permissions);
        }
    }
}
