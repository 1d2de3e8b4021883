/*
 * Wraps one tool status so a screen can toggle it in memory and send the net result later. Each
 * display keeps whether it began as new and whether it is now active; IsChanged and IsDeleted
 * derive from those two flags. Every change to IsActive notifies bindings and calls
 * ToolStatusChange. ActivateStatus reuses a matching status already in a collection or adds a
 * freshly built one, and WcfUpdate packs the current state for sending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.DisplayClasses
{
    /// <summary>
    /// A status on a tool as a screen edits it: set, cleared and undone in memory until the tool's update is sent
    /// </summary>
    public class ToolStatusDisplay : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Fixed at construction; it decides what Undo restores and what counts as a change.
        /// </summary>
        private readonly bool mIsNew;
        private bool mIsActive = true;

        public ToolStatusDisplay(WcfToolStatus toolStatus, WcfStatusType statusType, WcfEmployee employee, bool isNew, StatusLogReasons logReason = StatusLogReasons.NotSet)
        {
            ToolStatus = toolStatus;
            StatusType = statusType;
            Employee = employee;
            LogReason = logReason;
            mIsNew = isNew;
            ClearCommand = new SimpleCommand { ExecuteDelegate = o => Clear() };
        }

        public ToolStatusDisplay(WcfToolStatusDisplay toolStatus, bool isNew)
            : this(toolStatus.ToolStatus, toolStatus.StatusType, toolStatus.Employee, isNew)
        {
        }

        public WcfToolStatus ToolStatus { get; }

        public WcfStatusType StatusType { get; }

        public WcfEmployee Employee { get; }

        public StatusLogReasons LogReason { get; }

        public Action<ToolStatusDisplay> ToolStatusChange { get; set; }

        public ICommand ClearCommand { get; }

        public bool IsActive
        {
            get => mIsActive;
            private set
            {
                mIsActive = value;
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(IsChanged));
                ToolStatusChange?.Invoke(this);
            }
        }

        /// <summary>
        /// A new status that was cleared again: it is dropped from the tool
        /// </summary>
        public bool IsDeleted => mIsNew && !mIsActive;

        /// <summary>
        /// New and active, or existing and cleared, count as changes; new and cleared, or existing
        /// and active, do not.
        /// </summary>
        public bool IsChanged => mIsNew ? mIsActive : !mIsActive;

        public bool ToolIsManagedOutOfBox { get; set; }

        public bool IsManagedOutOfBox => IsActive && ToolStatus.StatusID == (int)ToolStatuses.ReturnManagedOnRack;

        public bool IsStatusAlerted => IsActive && StatusType.GenerateAlert;

        public bool IsAudioWarned => IsActive && StatusType.GenerateWarning;

        /// <summary>
        /// The employee passed in wins over the status's stored employee id; the last argument is
        /// true once the status has been cleared.
        /// </summary>
        public WcfToolStatusUpdate WcfUpdate => new WcfToolStatusUpdate(ToolStatus, Employee?.Id ?? ToolStatus.EmployeeID, LogReason, !IsActive);

        public void Clear()
        {
            IsActive = false;
        }

        public void Reactivate()
        {
            // Reactivating an already active status does nothing, so no notification or callback
            // fires.
            if (!IsActive)
            {
                IsActive = true;
            }
        }

        public void Undo()
        {
            if (IsChanged)
            {
                // Returns to the starting state: an existing status becomes active again and a new
                // one inactive.
                IsActive = !mIsNew;
            }
        }

        public string GetStatusDescriptionString()
        {
            // Shown in local time; empty parts such as a missing employee are left out of the
            // joined text.
            var applied = ToolStatus.DateApplied.ToLocalTime();
            return string.Join(" ", new[] { StatusType.DisplayName, Employee?.DisplayName, $"{applied.ToShortDateString()} {applied.ToShortTimeString()}" }
                .Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public static class ToolStatusDisplayExtensions
    {
        public static ToolStatusDisplay Get(this IEnumerable<ToolStatusDisplay> statuses, ToolStatuses statusType)
        {
            // A null collection gives null; with duplicates the first match wins.
            return statuses?.FirstOrDefault(s => s.ToolStatus.StatusID == (int)statusType);
        }

        /// <summary>
        /// Sets the status on the tool: the one it has is set again, else a new one of the status type is added
        /// </summary>
        public static ToolStatusDisplay ActivateStatus(this ObservableCollection<ToolStatusDisplay> statuses, ToolStatuses statusType, int toolId,
            IEnumerable<WcfStatusType> statusTypes, Action<ToolStatusDisplay> toolStatusChange, WcfEmployee employee = null, int? info = null,
            StatusLogReasons reason = StatusLogReasons.NotSet)
        {
            var status = statuses.Get(statusType);
            // A present, non-deleted status is reused; its info changes only when a new value is
            // given.
            if (status != null && !status.IsDeleted)
            {
                status.ToolStatus.Info = info ?? status.ToolStatus.Info;
                status.Reactivate();
                return status;
            }

            // A new status that was cleared again is removed so it does not sit beside the fresh
            // one.
            if (status != null)
            {
                statuses.Remove(status);
            }

            status = new ToolStatusDisplay(
                new WcfToolStatus { ToolID = toolId, StatusID = (int)statusType, Info = info, EmployeeID = employee?.Id, DateApplied = DateTime.UtcNow },
                statusTypes.First(st => st.Id == (int)statusType),
                employee,
                true,
                reason) { ToolStatusChange = toolStatusChange };
            statuses.Add(status);
            // Called explicitly because a freshly built status fires nothing until its IsActive
            // changes.
            toolStatusChange?.Invoke(status);
            return status;
        }
    }
}
