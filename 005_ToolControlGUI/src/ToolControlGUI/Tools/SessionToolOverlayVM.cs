using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The tool editor overlay on a tool as an employee's session holds it (not read again), opened on its status tab
    /// </summary>
    public class SessionToolOverlayVM : CommitToolOverlayVM
    {
        public SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ToolDisplay tool, bool isNew, bool autoAddToKit)
            : base(info, sessionEmployee, false, true)
        {
            ToolChangeVM.SelectedToolChanged(tool);
            UserInstructions = (isNew ? GUIStrings.Adding + " " : string.Empty) + tool.MasterTool.PartNumber;
        }
    }
}
