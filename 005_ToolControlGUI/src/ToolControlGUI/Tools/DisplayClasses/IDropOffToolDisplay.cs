using ToolControl.Database.DisplayClasses;

namespace ToolControlGUI.Tools.DisplayClasses
{
    /// <summary>
    /// A tool or personal tool dropped off or delivered through a locker: the id of the item, the tool-in-process
    /// record the drop-off made for it, and the status changes made on it
    /// </summary>
    public interface IDropOffToolDisplay : IToolDisplay
    {
        int ItemId { get; }

        int? InProcessId { get; set; }

        string StatusChangesString { get; }
    }
}
