/*
 * Deactivates a batch of master tools. Each edit target is checked in turn and becomes either a
 * prohibited item carrying a reason or a master tool update marked Deactivated. The updates are
 * sent in groups through MasterToolGuiUpdater, and the failures of the last send are kept for the
 * error report.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GuiShared.GuiUpdaters;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    //  Deactivates the chosen master tools that no active tool is an instance of, through the service
    public class MassMasterToolScrapVM : AbstractMassEditVM<HotLinkEditInfo>
    {
        /// <summary>
        /// Holds the failures of the latest send and is replaced on each send. It starts empty, so
        /// the report lists nothing before any send.
        /// </summary>
        private List<ToolControlSystem.ConditionInfo> mFailures = new List<ToolControlSystem.ConditionInfo>();

        public MassMasterToolScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info)
            : base(editRequest, GUIStrings.Editing + ": " + GUIStrings.MasterTools, info)
        {
        }

        public override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            var masterToolGetter = new WcfMasterToolGetter(dbConnection, Info.UserDefinedFieldCache);
            var toolsDb = new ToolsDb(dbConnection);
            // Checks run in order: missing, already deactivated, then any active tool of this
            // master tool. A master tool that is both deactivated and in use is therefore reported
            // as AlreadyDeactivated.
            return mEditRequest.EditTargets.Select(target =>
            {
                WcfMasterTool masterTool = masterToolGetter.GetByPrimaryKey(target.Id);
                if (masterTool == null)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.ItemNotFound);
                }
                if (masterTool.Deactivated)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.AlreadyDeactivated);
                }
                if (toolsDb.GetActiveIdForMasterToolId(target.Id).Count > 0)
                {
                    return new MassEditItem<int>(ChangeProhibitedReasons.MasterStillHasInstance);
                }
                masterTool.Deactivated = true;
                // The update is filed under the target's home location and carries the master tool
                // with Deactivated already set.
                return (IMassEditItem)new MassEditItem<WcfMasterToolUpdate>(target.HomeLocationId, new WcfMasterToolUpdate(masterTool, null));
            }).ToList();
        }

        protected override string GetUserPromptToConfirm()
        {
            return $"{GUIStrings.Deactivate}: {mItemCount} {GUIStrings.MasterTools}?";
        }

        protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
        {
            UpdateProgress($"{GUIStrings.Update} {GUIStrings.MasterTools}");
            // The lambda sends one group of updates. SendMassUpdatesToService returns the
            // failures, and only their condition info is kept.
            mFailures = SendMassUpdatesToService(massUpdates.ToList(), updates =>
            {
                // The cast requires every item in the group to be a master tool update item, not
                // one of the prohibited MassEditItem<int> items.
                var updater = new MasterToolGuiUpdater(updates.Cast<MassEditItem<WcfMasterToolUpdate>>().Select(u => u.Update).ToList(), null, Info.UserDefinedFieldCache);
                updater.Execute(Info);
            }).Select(f => f.info).ToList();
            // Returns true when at least one update failed.
            return mFailures.Count != 0;
        }

        protected override void ReportFailureExplanation()
        {
            // Each failure is shown as its short display followed by its details in parentheses,
            // and the failures are joined by spaces.
            UpdateProgress(GUIStrings.FinishedWithErrors + " : " + string.Join(" ", mFailures.Select(f => f.ShortDisplay + " (" + f.Details + ")")));
        }
    }
}
