/*
 * Adds a pause to the base list's tool update handling: while paused, incoming tool ids are queued
 * under a lock instead of applied, and unpausing replays the distinct queued ids through the base
 * handler and refreshes. Tag scans are matched case-insensitively against the loaded tools, and
 * the session's ReturnMode chooses between returning a tool and issuing it to the session
 * employee.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib
{
    //  The crib's tools in an employee's session: the employee's tools shown, a scanned tag issues or returns its tool;
    //  while a commit runs the tool updates wait
    public class ToolCribToolListVM : AbstractToolDisplayListVM
    {
        /// <summary>
        /// The flag and the queue change together under this lock, so an update arriving during
        /// unpause is either in the replay snapshot or applied directly, never left in the queue.
        /// </summary>
        private readonly object mToolUpdatePauseLock = new object();
        private readonly List<int> mPausedToolUpdates = new List<int>();
        private bool mToolUpdatePaused;

        public ToolCribToolListVM(IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId)
            : base(info, employee, deviceLocationId, true)
        {
            Refresh();
        }

        public SessionToolChangeVM SessionToolChange { get; } = new SessionToolChangeVM();

        public void UpdateToolUpdatePause(bool pause)
        {
            List<int> pausedUpdates;
            lock (mToolUpdatePauseLock)
            {
                mToolUpdatePaused = pause;
                // Duplicates are dropped, so queued ids 5, 7, 5 replay as 5, 7. Pausing again
                // keeps the queue; only unpausing clears it.
                pausedUpdates = mPausedToolUpdates.Distinct().ToList();
                if (!pause)
                {
                    mPausedToolUpdates.Clear();
                }
            }

            // Database work and the refresh run outside the lock, so incoming updates are not held
            // up by them.
            if (!pause && pausedUpdates.Count > 0)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    // Calling the base handler directly skips the override's pause check, and the
                    // replay is never marked as manually forced.
                    base.ToolUpdateHandler(connection, pausedUpdates, false);
                }
                Refresh(false);
            }
        }

        public bool CheckForTagScan(string tag)
        {
            // With duplicate tags the first loaded tool wins; an unknown tag returns false and
            // changes nothing.
            ToolDisplay tool = Tools.FirstOrDefault(t => string.Equals(t.ToolInfo.Tag, tag, StringComparison.OrdinalIgnoreCase));
            if (tool == null)
            {
                return false;
            }

            Log.Write($"Tag {tag} scanned in session of employee {Employee?.Id}: {(SessionToolChange.ReturnMode ? "returning" : "issuing")} tool {tool.Id}");
            if (SessionToolChange.ReturnMode)
            {
                tool.Return();
            }
            else
            {
                tool.IssueOne(Employee, mInfo.EventInfo);
            }
            Refresh(false);
            return true;
        }

        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            lock (mToolUpdatePauseLock)
            {
                if (mToolUpdatePaused)
                {
                    mPausedToolUpdates.AddRange(updates);
                    return;
                }
            }
            base.ToolUpdateHandler(dbConnection, updates, updateWasManuallyForced);
        }

        protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            return Tools.Where(t => t.IsIssuedForEmployee(employeeId) && t.VerificationInfo.IsVerificationNeeded()).ToList();
        }

        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            if (selectedItem is ToolDisplay tool)
            {
                new SessionToolOverlayVM(mInfo, Employee, tool, false, false).Launch();
            }
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            // The employee id is used as a current-user filter only when ShowCurrentUser is set
            // and the mode allows it; otherwise null is passed.
            new ToolSearchAtDeviceVM(Tools, mInfo, mode, ShowCurrentUser && mode.IsCurrentUserFilterable() ? Employee?.Id : null, Employee).Launch();
        }
    }
}
