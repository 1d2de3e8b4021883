/*
 * Both tests first append their target to the monitor's details. They then finish the monitor,
 * with notifications, as IDLE on success or with a failure code and reason, and return whether the
 * target answered. TcpPingTest waits at most the timeout for a TCP connect and sorts socket errors
 * by their code. PingTest sends one ICMP echo and reports its round trip time.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ToolControlSystem.Enums;

namespace GuiShared.Diagnostics
{
    //  Network tests towards the service's computer, each finishing the monitor it is given
    public static class ServiceConnectionDiagnostics
    {
        //  Opens a TCP connection to the service's port
        public static bool TcpPingTest(string host, int port, DiagnosticTestMonitor monitor, int timeoutMilliseconds)
        {
            monitor.UpdateDetails($"{host}:{port}");
            try
            {
                using (var client = new TcpClient())
                {
                    // Wait returns false when the timeout passes first. A failed connect surfaces
                    // here as an AggregateException, which the catch unwraps with
                    // GetBaseException.
                    if (client.ConnectAsync(host, port).Wait(timeoutMilliseconds))
                    {
                        monitor.Finish(ConditionCodes.IDLE, null, true);
                        return true;
                    }
                    monitor.Finish(ConditionCodes.SERVICE_CALL_TIMEOUT, $"{timeoutMilliseconds} ms", true);
                }
            }
            catch (Exception e)
            {
                var socketException = e.GetBaseException() as SocketException;
                // HostNotFound and NoData, both name-lookup failures, share one code. A non-socket
                // exception gives a null code and lands in default.
                switch (socketException?.SocketErrorCode)
                {
                    case SocketError.HostNotFound:
                    case SocketError.NoData:
                        monitor.Finish(ConditionCodes.SOCKET_HOST_NOT_FOUND, socketException.Message, true);
                        break;
                    case SocketError.ConnectionRefused:
                        monitor.Finish(ConditionCodes.SOCKET_CONNECTION_REFUSED, socketException.Message, true);
                        break;
                    default:
                        monitor.Finish(ConditionCodes.SOCKET_EXCEPTION, e.GetBaseException().Message, true);
                        break;
                }
            }
            // Reached after a timeout or any caught failure, each of which has already finished
            // the monitor.
            return false;
        }

        //  An ICMP echo to the service's computer
        public static bool PingTest(string host, DiagnosticTestMonitor monitor, int timeoutMilliseconds = 4000)
        {
            monitor.UpdateDetails(host);
            try
            {
                using (var ping = new Ping())
                {
                    // Send blocks this thread for up to the timeout, 4000 ms by default.
                    var reply = ping.Send(host, timeoutMilliseconds);
                    if (reply.Status == IPStatus.Success)
                    {
                        monitor.Finish(ConditionCodes.IDLE, $"{reply.RoundtripTime} ms", true);
                        return true;
                    }
                    // A timed-out echo maps to SERVICE_CALL_TIMEOUT and any other non-success
                    // status to SOCKET_EXCEPTION, with the status name as details.
                    monitor.Finish(reply.Status == IPStatus.TimedOut ? ConditionCodes.SERVICE_CALL_TIMEOUT : ConditionCodes.SOCKET_EXCEPTION, reply.Status.ToString(), true);
                }
            }
            catch (PingException e)
            {
                // Only PingException is caught, and it is reported as an unresolvable host. Other
                // exceptions pass to the caller with the monitor unfinished.
                monitor.Finish(ConditionCodes.SOCKET_HOST_NOT_FOUND, e.GetBaseException().Message, true);
            }
            return false;
        }
    }
}
