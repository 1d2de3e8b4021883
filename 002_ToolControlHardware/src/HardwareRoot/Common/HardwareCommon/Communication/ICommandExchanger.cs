/*
 * Defines a disposable link that sends commands with byte payloads, raises received messages as
 * events, and reports connection changes.
 */
using System;

namespace ToolControlHardware.Communication.Commands
{
    public interface ICommandExchanger : IDisposable
    {
        event Action<HardwareCommands, Byte[]> MessageReceived;

        event Action<ICommandExchanger, bool> ConnectionChangedEvent;

        void CommandSend(HardwareCommands command, Byte[] data);
        void StartConnecting();

        bool Connected { get; }
    }
}
