/*
 * Door contract where unlock and status requests answer through callbacks and changes arrive via
 * DoorStatusUpdated.
 */
using System;
using GuiShared.Device.Hardware;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IDoorStatusProvider
    {
        void UnlockDoor(Action<CommandResults> callback);
        void DoorStatusRequest(Action<CommandResults> callback);
        event Action<DoorStatusData> DoorStatusUpdated;
    }
}
