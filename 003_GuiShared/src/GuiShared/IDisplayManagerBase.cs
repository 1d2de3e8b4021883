using Common.EventAggregator;
using ToolControlSystem.Interfaces;

namespace GuiShared
{
    //  The program's info object as the shared code uses it
    public interface IDisplayManagerBase
    {
        IEventAggregator EventManager { get; }
        GuiTypes GuiType { get; }
        IDeviceService ServiceInterface { get; }
    }
}
