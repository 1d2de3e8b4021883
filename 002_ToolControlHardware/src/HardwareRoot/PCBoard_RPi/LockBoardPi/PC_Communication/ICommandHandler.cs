/*
 * Handles one command: it takes the payload bytes, replies through a supplied send callback, and
 * reports boot-mode support and log text.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public interface ICommandHandler
    {
        bool BootModeSupport { get; }

        void ProcessData(Byte[] data);

        void Respond(Action<HardwareCommands, Byte[], string> sendMessage);

        string LogData();
    }
}
