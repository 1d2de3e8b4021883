/*
 * Holds one entry of a mass process completion: the base item's location and id, plus either a
 * full tool or a personal tool.
 */
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolCompleteProcessMassEditItem : MassEditItem<int>
    {
        public ToolControlSystem.Wcf.WcfTool Tool { get; }

        public WcfPersonalTool PersonalTool { get; }

        public ToolCompleteProcessMassEditItem(int homeLocationId, int update, ToolControlSystem.Wcf.WcfTool tool) 
            : base(homeLocationId, update)
        {
            Tool = tool;
        }

        /// <summary>
        /// Only PersonalTool is set here, so Tool stays null.
        /// </summary>
        public ToolCompleteProcessMassEditItem(int homeLocationId, int update, WcfPersonalTool personalTool)
          : base(homeLocationId, update)
        {
            PersonalTool = personalTool;
        }
    }
}
