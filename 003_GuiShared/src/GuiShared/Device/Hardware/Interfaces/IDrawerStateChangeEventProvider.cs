/*
 * Contract for a source that raises drawer state changes and exposes the current drawer state.
 */
using GuiShared.Device.Hardware;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IDrawerStateChangeEventProvider
    {
        event System.Action<DrawerStateChangeData> DrawerStateChangedEvent;
        DrawerStateChangeData DrawerStateStatus { get; }
    }
}
