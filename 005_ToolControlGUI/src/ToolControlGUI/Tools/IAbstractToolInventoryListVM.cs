namespace ToolControlGUI.Tools
{
    //  A device's list of the tools at it
    public interface IAbstractToolInventoryListVM
    {
    }
}
