/*
 * Declares a disposable contract that takes a provider bound to IGenericCommandProvider of TCmd
 * and exposes an integer DeviceId.
 */
using System;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IGenericCommandExecutor<TCommandProvider, TCmd> : IDisposable where TCommandProvider : IGenericCommandProvider<TCmd>
    {
        void SendCommandToDevice(TCommandProvider provider);
        int DeviceId { get; }
    }
}
