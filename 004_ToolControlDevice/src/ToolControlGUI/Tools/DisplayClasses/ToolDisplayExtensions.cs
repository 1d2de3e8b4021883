namespace ToolControlGUI.Tools.DisplayClasses
{
    public static class ToolDisplayExtensions
    {
        /// <summary>
        /// A kit that is in no other kit
        /// </summary>
        public static bool IsTopParent(this ToolDisplay tool)
        {
            return tool.IsKit && tool.ToolInfo?.ParentToolID == null;
        }
    }
}
