/*
 * Sends one 48-byte SNTP request over UDP to port 123, waits up to three seconds, and turns the
 * server's transmit timestamp into local time.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Common
{
    public static class TimeServerHelper
    {
        private const int NTP_PORT = 123;
        private const int TIMEOUT_MS = 3000;

        /// <summary>
        /// Asks the server for the time over SNTP; null when it does not answer.
        /// </summary>
        public static DateTime? GetTimeServerTime(string server)
        {
            byte[] request = new byte[48];
            request[0] = 0x1B;
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = TIMEOUT_MS;
                client.Connect(server, NTP_PORT);
                client.Send(request, request.Length);
                IPEndPoint remote = null;
                byte[] response;
                try
                {
                    // A timeout or a refusal yields null; other errors, including those from
                    // Connect and Send above, reach the caller.
                    response = client.Receive(ref remote);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    return null;
                }
                if (response.Length < 48)
                {
                    return null;
                }
                // Bytes 40 to 47 are the transmit timestamp, big-endian: whole seconds since 1900,
                // then a fraction counted in 1/2^32 of a second.
                ulong seconds = (ulong)response[40] << 24 | (ulong)response[41] << 16 | (ulong)response[42] << 8 | response[43];
                ulong fraction = (ulong)response[44] << 24 | (ulong)response[45] << 16 | (ulong)response[46] << 8 | response[47];
                // A fraction of 0x80000000 adds 500 ms; the sum is added to a UTC epoch of 1900
                // and then converted to local time.
                double milliseconds = seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds).ToLocalTime();
            }
        }
    }
}
