namespace ToolControlDevice.StateManagers
{
    //  The tool crib's state manager (ToolCribStateManager)
    public interface IToolCribStateManager
    {
    }
}
