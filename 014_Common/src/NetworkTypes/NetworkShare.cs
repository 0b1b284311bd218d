using System.Runtime.InteropServices;

namespace Common.NetworkTypes
{
    /// <summary>
    /// Connects to and disconnects from Windows network shares (mpr.dll), so that files can be
    /// copied to a share with given credentials.
    /// </summary>
    public static class NetworkShare
    {
        private const int RESOURCETYPE_DISK = 1;
        private const int CONNECT_TEMPORARY = 4;

        /// <summary>
        /// Connects to <paramref name="remoteUnc"/> with the credentials; returns the Windows
        /// error code, 0 on success.
        /// </summary>
        public static int ConnectToShare(string remoteUnc, string userName, string password)
        {
            var resource = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                lpRemoteName = remoteUnc
            };

            int result = WNetAddConnection2(resource, password, userName, CONNECT_TEMPORARY);
            if (result != 0)
            {
                Log.Write(Log.Type.Warning, $"Connecting to share {remoteUnc} failed with error {result}");
            }
            return result;
        }

        /// <summary>
        /// Drops the connection to <paramref name="remoteUnc"/>, even with open files when
        /// <paramref name="force"/> is set; returns the Windows error code, 0 on success (not
        /// being connected is no failure worth a log line).
        /// </summary>
        public static int DisconnectFromShare(string remoteUnc, bool force)
        {
            return WNetCancelConnection2(remoteUnc, 0, force);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string userName, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
        }
    }
}
