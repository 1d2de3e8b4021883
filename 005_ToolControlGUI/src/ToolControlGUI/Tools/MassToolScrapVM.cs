/*
 * Deactivates a batch of tools through the shared mass-edit flow. For each target,
 * ConstructMassEditItem checks the tool and returns either a refusal reason or an update that
 * carries the tool marked as deactivated. SendUpdateToDevice gets one device's items, lets the
 * updater check for kit children affected by the deactivation, and then sends the changes.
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
    //  Deactivates the chosen tools, with the children of deactivated kits, on the device of each
    public class MassToolScrapVM : AbstractMassToolEditVM<HotLinkEditInfo>
    {
        public MassToolScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
        }

        protected override IMassEditItem ConstructMassEditItem(MassEditTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            WcfTool tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            // The checks run in this order and the first one that fails gives the reason: the tool
            // is missing, already deactivated, sitting in a pocket, or on a device other than the
            // local one.
            if (tool == null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.ToolNotExists);
            }
            if (tool.Deactivated)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.AlreadyDeactivated);
            }
            if (tool.PocketID != null)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.CantDeactivateToolInPocket);
            }
            // -1 means no local device, so tools on any device pass; with local device 4, a tool
            // on device 9 is refused.
            if (mLocalDeviceId != -1 && mLocalDeviceId != tool.DeviceLocationID)
            {
                return new MassEditItem<int>(ChangeProhibitedReasons.NotForLocal);
            }

            // The flag is set on the loaded copy, which travels whole in the update; no database
            // write happens here.
            tool.Deactivated = true;
            // The item carries the tool's own device, not the deviceLocationId passed in.
            return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, tool.DeviceLocationID, new WcfToolChangeUpdate(target.Id, tool), true);
        }

        protected override string GetUserPromptToConfirm()
        {
            return $"{GUIStrings.Deactivate}{base.GetUserPromptToConfirm()}";
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // The cast throws InvalidCastException on any item that isn't a
            // MassEditItem<WcfToolChangeUpdate>, such as a refusal built above, so this list must
            // hold accepted items only.
            List<WcfToolChangeUpdate> changes = updates.Cast<MassEditItem<WcfToolChangeUpdate>>().Select(u => u.Update).ToList();
            // The whole change list goes through the kit-children check before it is sent.
            ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, changes);
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, changes, deviceLocationId, mLocalDeviceId);
        }
    }
}
