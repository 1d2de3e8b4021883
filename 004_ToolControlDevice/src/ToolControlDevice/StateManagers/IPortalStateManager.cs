using System.Windows.Input;

namespace ToolControlDevice.StateManagers
{
    //  A portal's state manager as its screens bind it: service link and menu button
    public interface IPortalStateManager
    {
        bool IsConnectedToService { get; }
        ICommand MenuCommand { get; }
    }
}
