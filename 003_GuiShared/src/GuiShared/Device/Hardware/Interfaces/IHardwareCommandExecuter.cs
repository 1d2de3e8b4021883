/*
 * Contract for sending hardware command providers to a device, with its device id, a
 * connection-lost event and disposal.
 */
using GuiShared.Device.Hardware.Interfaces;
using System;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHardwareCommandExecuter : IDisposable
    {
        void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider);
        event Action ConnectionLostEvent;
        int DeviceId { get; }
    }
}
