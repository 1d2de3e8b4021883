/*
 * Keeps a tool list whose tools are edited before they are committed, so that incoming tool
 * updates do not overwrite local edits. ToolUpdateHandler drops update ids for tools marked
 * IsChanged unless the update was forced; ReloadAllChangedTools forces an update for exactly those
 * tools and then refreshes. Verification on demand is switched off, editing an instance opens a
 * commit overlay, and searching uses the device search.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GuiShared;
using ToolControl.Database;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  The tools of a device location held by a work flow while it changes them: a tool with changes not yet committed
    //  is not replaced by the updates others send; ReloadAllChangedTools reads the changed tools again once committed
    public class DelayedCommitToolDisplayListVM : AbstractToolDisplayListVM
    {
        public DelayedCommitToolDisplayListVM(IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId)
            : base(info, employee, deviceLocationId, false)
        {
            Refresh();
        }

        //  the kit's tools follow it: issued with it to its employee, returned with it
        public void HandleChildrenWhenParentChanges(ToolDisplay parent)
        {
            // Children are tools whose ParentToolID equals this tool's id; tools without ToolInfo
            // are skipped.
            foreach (ToolDisplay child in Tools.Where(t => t.ToolInfo?.ParentToolID == parent.Id).ToList())
            {
                if (parent.IsIssued && !child.IsIssued)
                {
                    // A child goes to the employee of the parent's issued tool record, or to the
                    // list's employee when there is no such record.
                    child.IssueOne(parent.IssuedTool?.Employee ?? Employee, mInfo.EventInfo);
                    child.IssueWithParentConditionCheck();
                }
                else if (!parent.IsIssued && child.IsIssued)
                {
                    child.ReturnAll(true);
                }
                // Recurses into every child whatever its state, so each level of nested tools
                // follows its own parent in turn.
                HandleChildrenWhenParentChanges(child);
            }
        }

        public void ReloadAllChangedTools()
        {
            // Ids are collected before the UI-thread work; when none are changed, nothing is read.
            List<int> changed = Tools.Where(t => t.IsChanged).Select(t => t.Id).ToList();
            if (changed.Count == 0)
            {
                return;
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    // Forced, so the override below keeps these ids even though their tools are
                    // still marked changed.
                    ToolUpdateHandler(conn, changed, true);
                }
                Refresh(false);
            });
        }

        protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
        {
            if (!updateWasManuallyForced)
            {
                // A tool missing from the list gives null, which is not true, so its update is
                // kept; for example, ids [3, 7] with tool 7 changed become [3].
                updates = updates.Where(id => Tools.FirstOrDefault(t => t.Id == id)?.IsChanged != true).ToList();
            }
            base.ToolUpdateHandler(dbConnection, updates, updateWasManuallyForced);
        }

        protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            // An empty list, so no tool is offered for verification on demand here.
            return new List<ToolDisplay>(0);
        }

        protected override void EditInstanceCommandExecute(object selectedItem)
        {
            ThreadHelper.MoveCurrentToOnUIThread(ToolsView, selectedItem);
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ITOOL_INFORMATION_DISPLAY_MANAGER_VM_INSTANCE_COMMAND_EXECUTE, mInfo,
                () => new CommitToolOverlayVM(mInfo, Employee, ToolsView).Launch());
        }

        protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
        {
            new ToolSearchAtDeviceVM(Tools, mInfo, mode, ShowCurrentUser && mode.IsCurrentUserFilterable() ? Employee?.Id : null, Employee).Launch();
        }
    }
}
