/*
 * Clears one status from a batch of tools through the mass-edit flow; mEditRequest.Id holds the
 * status id to match. For each target, the tool must exist, must be on the local device when one
 * is set, and must currently carry that status, or else a refusal reason is returned. An accepted
 * target gets a change update holding one status update for the found status, attributed to the
 * signed-in employee as user-reported. SendUpdateToDevice forwards one device's updates.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //  Clears the status type the request names (its Id) from the chosen tools, on the device of each
    public class MassToolStatusUpdateVM : AbstractMassToolEditVM<HotLinkEditInfo>
    {
        public MassToolStatusUpdateVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            WcfTool tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            if (tool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolNotExists);
            }
            // -1 means no local device, so every device passes this check.
            if (mLocalDeviceId != -1 && mLocalDeviceId != tool.DeviceLocationID)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.NotForLocal);
            }
            // Only the first status on the tool with a matching status id is cleared; a tool
            // without one is refused as not found.
            WcfToolStatus status = new WcfToolStatusGetter(dbConnection).FilterByToolId(target.Id).FirstOrDefault(s => s.StatusID == mEditRequest.Id);
            if (status == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ItemNotFound);
            }

            // The update is built from the tool id and the status update only, not from the tool
            // object that the scrap edit passes.
            var update = new WcfToolChangeUpdate(target.Id, statusUpdates: new[] { new WcfToolStatusUpdate(status, mInfo.CurrentEmployee.Id, StatusLogReasons.UserReported, true) });
            return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, tool.DeviceLocationID, update, true);
        }

        protected override string GetUserPromptToConfirm()
        {
            // The clear-status words come first, followed by the base prompt text.
            return $"{GUIStrings.Clear} {GUIStrings.Status}{base.GetUserPromptToConfirm()}";
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // As in the scrap edit, the cast throws on any refusal item, so only accepted items
            // may reach this method.
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates.Cast<MassEditItem<WcfToolChangeUpdate>>().Select(u => u.Update).ToList(), deviceLocationId, mLocalDeviceId);
        }
    }
}
