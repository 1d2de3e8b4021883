using System;
using GuiShared.Device.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    //  The rotary tambour control board: its commands, the door-closed and override-button messages it sends unasked
    public interface IRotaryTambourController : IHardwareCommandExecuter
    {
        event Action DoorCloseDetected;
        event Action<bool> OverrideButtonStateChanged;
    }
}
