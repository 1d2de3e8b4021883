/*
 * Lets a device give the tool grid its header text and location emphasis.
 */
namespace ToolControlGUI.Tools
{
    public interface IToolGridDevice
    {
        string PrimaryHeader { get; }
        bool EmphasizeLocationDisplay { get; }
    }
}
