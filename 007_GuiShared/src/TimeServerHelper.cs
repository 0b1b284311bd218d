using System;
using System.Net;
using System.Net.Sockets;

namespace GuiShared
{
    /// <summary>
    /// Asks a host for the time over SNTP (UDP port 123). A host that does not answer, or refuses,
    /// is not a time server and gives null; a host that cannot be resolved throws.
    /// </summary>
    public static class TimeServerHelper
    {
        private const int NTP_PORT = 123;
        private const int NTP_PACKET_SIZE = 48;
        private const int TRANSMIT_TIMESTAMP_OFFSET = 40;

        public static DateTime? GetTimeServerTime(string server, int timeoutMillisecs = 3000)
        {
            // Leap indicator 0, version 3, mode 3 (client).
            var request = new byte[NTP_PACKET_SIZE];
            request[0] = 0x1B;

            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = timeoutMillisecs;
                udp.Connect(server, NTP_PORT);
                udp.Send(request, request.Length);

                byte[] reply;
                try
                {
                    IPEndPoint remote = null;
                    reply = udp.Receive(ref remote);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.ConnectionReset
                                                 || ex.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    return null;
                }

                if (reply.Length < NTP_PACKET_SIZE)
                {
                    return null;
                }

                ulong seconds = ReadBigEndian(reply, TRANSMIT_TIMESTAMP_OFFSET);
                ulong fraction = ReadBigEndian(reply, TRANSMIT_TIMESTAMP_OFFSET + 4);
                // A zero transmit time means the server has no time to give.
                if (seconds == 0)
                {
                    return null;
                }

                var milliseconds = seconds * 1000 + fraction * 1000 / 0x100000000UL;
                return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
            }
        }

        private static ulong ReadBigEndian(byte[] data, int offset)
        {
            return ((ulong)data[offset] << 24) | ((ulong)data[offset + 1] << 16) | ((ulong)data[offset + 2] << 8) | data[offset + 3];
        }
    }
}
