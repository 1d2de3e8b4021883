/*
 * Formats board log lines as prefix, message and data, and writes them to the console log. The
 * byte-array and command overloads build the message text and then pass down to the string form.
 */
using System;
using Common;

namespace ToolControlHardware.LockBoardPi
{
    public static class DisplayLogHelper
    {
        //-----------------------------------------------------------------------------------
        public static void Add(string prefix, string message, string data = null)
        {
            Log.Write(Log.Type.Console, "{0}: {1} {2}", prefix, message, data ?? string.Empty);
        }

        //-----------------------------------------------------------------------------------
        public static void Add(string prefix, string message, byte[] data, bool isSend)
        {
            // Bytes print as dash-separated hex in brackets, so {0x01, 0xA2} shows as [01-A2];
            // null data prints nothing, and isSend picks the TX or RX label.
            Add(prefix, $"{(isSend ? "TX" : "RX")} {message}", Hex(data));
        }

        //-----------------------------------------------------------------------------------
        public static void Add(string prefix, Enum command, string logData, byte[] data, bool logSendInDisplay)
        {
            Add(prefix, $"{command} {logData}", data, logSendInDisplay);
        }

        //-----------------------------------------------------------------------------------
        private static string Hex(byte[] data) => data == null ? string.Empty : "[" + BitConverter.ToString(data) + "]";
    }
}
