using System;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.DoorStatus
{
    public interface IDoorStatusProvider
    {
        void UnlockDoor(Action<CommandResults> callback);
        void DoorStatusRequest(Action<CommandResults> callback);
        event Action<DoorStatusData> DoorStatusUpdated;
    }
}
