/*
 * Runs two reachability checks against the service host and reports each outcome to a
 * DiagnosticTestMonitor. TcpPingTest attempts a TCP connect to a host and port within a timeout,
 * and PingTest sends an ICMP ping. Each public method turns the inner result, or a caught
 * exception, into a ConditionCodes value for monitor.Finish. It returns true only when that value
 * is Success.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GuiShared.Diagnostics;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.ServiceInterface
{
    public static class ServiceConnectionDiagnostics
    {
        public static bool TcpPingTest(string url, int port, DiagnosticTestMonitor monitor, int timeoutMsecs = 8000)
        {
            bool connected = false;
            try
            {
                ConditionCodes rtn = TcpPingTestInner(url, port, timeoutMsecs);
                monitor.Finish(rtn, null, true);
                connected = rtn == ConditionCodes.Success;
            }
            catch (Exception e)
            {
                // Any exception from the inner test, such as one thrown by BeginConnect, is
                // reported as ServerError with its message.
                monitor.Finish(ConditionCodes.ServerError, e.Message, true);
            }

            return connected;
        }

        private static ConditionCodes TcpPingTestInner(string url, int port, int timeoutMsecs)
        {
            ConditionCodes rtn;
            // The socket is created for IPv4 only.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IAsyncResult result = socket.BeginConnect(url, port, null, null);
            // The wait's return value is ignored; the outcome is read from socket.Connected
            // afterwards.
            result.AsyncWaitHandle.WaitOne(timeoutMsecs, true);

            if (socket.Connected)
            {
                socket.EndConnect(result);
                rtn = ConditionCodes.Success;
            }
            else
            {
                // When the socket is not connected, a bound socket is reported as a timeout and an
                // unbound one as refused.
                if (socket.IsBound)
                {
                    rtn = ConditionCodes.ServieConnectionTimeoutFailure;
                }
                else
                {
                    rtn = ConditionCodes.ServiceConnectionRefusedFailure;
                }
            }

            socket.Close();
            return rtn;
        }

        public static bool PingTest(string url, DiagnosticTestMonitor monitor)
        {
            bool connected = false;
            try
            {
                string message;
                ConditionCodes rtn = PingTestInner(url, out message);
                monitor.UpdateDetails(message);
                monitor.Finish(rtn, null, true);
                if (rtn == ConditionCodes.Success)
                {
                    connected = true;
                }
            }
            catch (Exception e)
            {
                // Ping.Send failures arrive wrapped, with any SocketException as the inner
                // exception. Error 11001 maps to IPAddressNotFound. Other codes are added to the
                // details and reported as CannotPingService.
                SocketException exception = e.InnerException as SocketException;
                if (exception != null)
                {
                    if (exception.ErrorCode == 11001) // "No such host is known"
                    {
                        monitor.Finish(ConditionCodes.IPAddressNotFound, null, true);
                    }
                    else
                    {
                        monitor.UpdateDetails(GUIStrings.ErrorCode + exception.ErrorCode);
                        monitor.Finish(ConditionCodes.CannotPingService, null, true);
                    }
                }
                else
                {
                    // Exceptions without a socket cause, such as an empty host name, are reported
                    // as ServerError.
                    monitor.Finish(ConditionCodes.ServerError, e.Message, true);
                }
            }

            return connected;
        }

        private static ConditionCodes PingTestInner(string url, out string message)
        {
            ConditionCodes rtn;
            using (var ping = new Ping())
            {
                PingReply result = ping.Send(url);
                if (result.Status == IPStatus.Success)
                {
                    // For example, a reply in 12 ms produces the localized prefix, the replying
                    // address and "12 ms".
                    message = $"{GUIStrings.PingReplyFrom} {result.Address} : {result.RoundtripTime} ms";
                    rtn = ConditionCodes.Success;
                }
                else
                {
                    // Any non-success status, not only a timeout, is reported as
                    // ServieConnectionTimeoutFailure, with the status name as the detail text.
                    message = result.Status.ToString();
                    rtn = ConditionCodes.ServieConnectionTimeoutFailure;
                }
            }

            return rtn;
        }
    }
}
