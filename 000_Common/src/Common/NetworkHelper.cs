/*
 * Resolves the host through DNS and answers true when any of its addresses is a loopback address
 * or a unicast address bound to one of this machine's interfaces.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Common
{
    public static class NetworkHelper
    {
        /// <summary>
        /// True when the host name or address names this machine.
        /// </summary>
        public static bool IsLocalIpAddress(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }
            try
            {
                IPAddress[] hostAddresses = Dns.GetHostAddresses(host);
                IPAddress[] localAddresses = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .ToArray();
                return hostAddresses.Any(a => IPAddress.IsLoopback(a) || localAddresses.Contains(a));
            }
            catch (Exception e)
            {
                // Any failure, such as an unknown name, is logged as a warning and counts as not
                // local.
                Log.Write(Log.Type.Warning, $"Could not resolve {host}: {e.Message}");
                return false;
            }
        }
    }
}
