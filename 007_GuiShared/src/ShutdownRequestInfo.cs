/*
 * Carries one shutdown request: its mode, the name of its source, optional software-update
 * details, whether to skip waiting for logout, and a callback for when shutdown completes. Two
 * public constructors feed one private one: the first takes any mode without update details, the
 * second always sets SoftwareUpdate mode with a version and file type and never skips the logout
 * wait.
 */
using System;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public class ShutdownRequestInfo
    {
        public ShutdownTypes ShutdownMode { get; }

        /// <summary>
        /// Only required if ShutdownMode is XmlUpdate
        /// </summary>
        public string SoftwareUpdateVersion { get; }

        /// <summary>
        /// Only required if ShutdownMode is XmlUpdate
        /// </summary>
        public FileTypes? SoftwareUpdateFileType { get; }

        public string SourceName { get; }
        public bool DoNotWaitForLogout { get; }

        public Action ShutdownCompleteCallback { get; }

        public ShutdownRequestInfo(ShutdownTypes mode, string sourceName, bool doNotWaitForLogout = false, Action shutdownCompleteCallback = null) :
            this(mode, sourceName, null, null, doNotWaitForLogout, shutdownCompleteCallback)
        {
        }

        public ShutdownRequestInfo(string sourceName, string softwareUpdateVersion, FileTypes updateFileType, Action shutdownCompleteCallback = null) :
            this(ShutdownTypes.SoftwareUpdate, sourceName, softwareUpdateVersion, updateFileType, false, shutdownCompleteCallback)
        {
        }

        private ShutdownRequestInfo(ShutdownTypes mode, string sourceName, string softwareUpdateVersion, FileTypes? updateFileType, bool doNotWaitForLogout, Action shutdownCompleteCallback)
        {
            ShutdownMode = mode;
            SourceName = sourceName;
            // The version may be null even in SoftwareUpdate mode; nothing here checks it.
            SoftwareUpdateVersion = softwareUpdateVersion;
            DoNotWaitForLogout = doNotWaitForLogout;
            ShutdownCompleteCallback = shutdownCompleteCallback;
            // Allowing update without version for recovery purposes
            SoftwareUpdateFileType = updateFileType;
        }

        public string LogInfo()
        {
            // A null version prints as empty text; the file type and callback are left out of the
            // log line.
            return $"Shutdown request {ShutdownMode} from {SourceName}, {SoftwareUpdateVersion ?? string.Empty}, {nameof(DoNotWaitForLogout)}={DoNotWaitForLogout}";
        }
    }
}
