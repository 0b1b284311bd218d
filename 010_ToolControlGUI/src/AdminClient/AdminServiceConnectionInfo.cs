/*
 * Extends service connection parameters with a display name, CommonName, that falls back to the
 * computer name and is kept through cloning and logging.
 */
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    [System.Serializable]
    public class AdminServiceConnectionInfo : ServiceConnectionParameters
    {
        public AdminServiceConnectionInfo(ServiceConnectionParameters serviceConnectionParams, string commonName = null)
            : base(serviceConnectionParams.ComputerName, serviceConnectionParams.Port, serviceConnectionParams.UseHttps, serviceConnectionParams.HttpsServicePath, serviceConnectionParams.HttpsStreamingPath)
        {
            // Null, empty or whitespace-only names fall back to the computer name; others are
            // trimmed, so "  Lab A " becomes "Lab A".
            if (string.IsNullOrWhiteSpace(commonName))
            {
                commonName = null;
            }
            CommonName = commonName?.Trim() ?? serviceConnectionParams.ComputerName;            
        }

        /// <remarks>for deserialization only</remarks>
        public AdminServiceConnectionInfo()
        {
        }

        public string CommonName { get; set; }

        public override ServiceConnectionParameters Clone()
        {
            // Passing its own CommonName keeps the name in the copy; a blank name would be
            // replaced by the computer name.
            return new AdminServiceConnectionInfo(this, this.CommonName);
        }

        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public string DisplayUri { get { return this.GetUri(false).ToString(); } }

        public override string LogInfo()
        {
            return $"{nameof(CommonName)}: {CommonName}; {base.LogInfo()}";
        }
    }
}
