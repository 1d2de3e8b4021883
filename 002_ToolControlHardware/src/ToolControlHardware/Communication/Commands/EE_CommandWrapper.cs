/*
 * Frames a hardware command for sending: a 6-byte header holding the command and the payload
 * length, then the payload copied in after it.
 */
using System;
using System.Buffers.Binary;

namespace ToolControlHardware.Communication.Commands
{
    public static class EE_CommandWrapper
    {
        public const int HEADER_SIZE = 6;

        //-----------------------------------------------------------------------------------
        //  u16 command, u32 payload length, both little-endian, then the payload
        public static byte[] CreateEECommand(HardwareCommands command, byte[] data)
        {
            // Null data becomes an empty payload, giving a 6-byte frame with length 0; 3 bytes of
            // data give a 9-byte frame.
            data = data ?? new byte[0];
            var frame = new byte[HEADER_SIZE + data.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(frame, (ushort)command);
            BinaryPrimitives.WriteUInt32LittleEndian(new Span<byte>(frame, 2, 4), (uint)data.Length);
            Array.Copy(data, 0, frame, HEADER_SIZE, data.Length);
            return frame;
        }
    }
}
