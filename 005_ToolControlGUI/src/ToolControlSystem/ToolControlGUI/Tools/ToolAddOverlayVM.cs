using System.Data.Common;
using ToolControl.Database;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// View model for adding a new tool. Similar to Commit VM, but we have to make a new tool display vs editing an existing one.
    /// </summary>
    public class ToolAddOverlayVM : CommitToolOverlayVM {

        public ToolAddOverlayVM(IDisplayManagerInfo info, int masterToolId, ToolControlSystem.Wcf.WcfEmployee sessionEmployee, int homeLocationId)
            : base(info, sessionEmployee) {
            // The defaultTool out value is passed on with the new display so the tool change view
            // model starts from those defaults.
            ToolDisplay t = ToolDisplayFactory.CreateNewToolDisplay(info.DbConnectionString, masterToolId, homeLocationId,
                info.UserDefinedFieldCache, out ToolControlSystem.Wcf.WcfDefaultTool defaultTool);
            this.ToolChangeVM.SelectedToolChanged(t, defaultTool);
            this.UserInstructions = GUIStrings.Adding + " " + t.MasterTool.PartNumber;
        }

        protected override void SaveChangesWrapped() {
            // Navigation happens only after the base save returns; if the save throws, the overlay
            // stays open.
            base.SaveChangesWrapped();
            // Navigate away from this one
            this.OnFinished();
        }
    }
}
