using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Encapsulates the info needed on the device side to resume/connect (aka "join", BuildA) the device to service during/after an app-update/auto-update.
    /// This information is stored in device parameters/the DB as it is needed for cases where the device app must be automatically restarted as a result of the update.
    /// </summary>
    public class JoinServiceInfo
    {
        public AuthenticationCredentialTypes CredentialType { get; set; }
        public string BadgeCredential { get; set; }
        public string UserNameCredential { get; set; }
        public string HashedUserLogin { get; set; }
        public ServiceConnectionParameters ServiceConnectionParams { get; set; }
        /// <summary> Is this for resuming after an update </summary>
        public bool IsResumedAfterUpdate { get; set; }
        /// <summary> Is this for resuming after an automatic restart due to DB recovery </summary>
        public bool IsAutoDbRecoveryMode { get; set; }

        /// <summary>
        /// For resuming an auto-update
        /// </summary>
        public JoinServiceInfo(WcfDeviceParameters deviceParameters)
        {
            // Throws if no credential type was stored, so this constructor is only for a device
            // with saved resume tokens.
            CredentialType = (AuthenticationCredentialTypes)deviceParameters.ResumeJoinServiceCredentialType.Value;
            if (CredentialType == AuthenticationCredentialTypes.Badge)
            {
                // The same stored token is read as a badge or a user name depending on the
                // credential type.
                BadgeCredential = deviceParameters.ResumeJoinServiceToken;
            }
            else if (CredentialType == AuthenticationCredentialTypes.UsernamePassword)
            {
                UserNameCredential = deviceParameters.ResumeJoinServiceToken;
                HashedUserLogin = deviceParameters.ResumeJoinServiceToken2;
            }
            // Cloned so that clearing the device parameters later does not empty this object's
            // copy.
            ServiceConnectionParams = deviceParameters.ServiceConnectionParams.Clone();
            IsResumedAfterUpdate = true;
        }

        /// <summary>
        /// For connecting with badge credential
        /// </summary>
        public JoinServiceInfo(ServiceConnectionParameters serviceConnectionParams, string badgeNumber)
        {
            CredentialType = AuthenticationCredentialTypes.Badge;
            BadgeCredential = badgeNumber;
            ServiceConnectionParams = serviceConnectionParams;
            IsResumedAfterUpdate = false;
        }

        /// <summary>
        /// For connecting with username/pw
        /// </summary>
        public JoinServiceInfo(ServiceConnectionParameters serviceConnectionParams, string userName, string hashedPw)
        {
            CredentialType = AuthenticationCredentialTypes.UsernamePassword;
            UserNameCredential = userName;
            HashedUserLogin = hashedPw;
            ServiceConnectionParams = serviceConnectionParams;
            IsResumedAfterUpdate = false;
        }

        /// <summary>
        /// For resuming with automatic restarter after device database recovery
        /// </summary>
        public JoinServiceInfo(ServiceConnectionParameters serviceConnectionParams)
        {
            // No credential is set here, so IsCompleteInfoForJoin returns false for this mode.
            IsAutoDbRecoveryMode = true;
            ServiceConnectionParams = serviceConnectionParams;
        }

        /// <summary>
        /// Badge joins need a non-empty badge; user name joins need both the user name and the
        /// hashed login.
        /// </summary>
        public bool IsCompleteInfoForJoin()
        {
            //to have joined with service, this join info could have came from either restarting after an update, or because a user joined
            return ServiceConnectionParams.IsValid() &&
                ((CredentialType == AuthenticationCredentialTypes.Badge && !string.IsNullOrEmpty(BadgeCredential)) ||
                (CredentialType == AuthenticationCredentialTypes.UsernamePassword && !string.IsNullOrEmpty(UserNameCredential) && !string.IsNullOrEmpty(HashedUserLogin)));            
        }

        /// <summary>
        /// Only says whether the badge and hashed login are null, so their values are never
        /// written; the user name is written as is.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // Any credential type other than Badge is reported as user name and password.
            bool isBadgeCredential = CredentialType == AuthenticationCredentialTypes.Badge;
            sb.Append("CredentialType: " + (isBadgeCredential ? "Badge" : "Username/password") + "; ");
            if (isBadgeCredential)
            {
                sb.Append("BadgeCredential is " + (BadgeCredential == null ? "null" : "not null") + "; ");
            }
            else
            {
                sb.Append("UserNameCredential: " + UserNameCredential + "; ");
                sb.Append("HashedUserLogin is " + (HashedUserLogin == null ? "null" : "not null") + "; ");
            }
            sb.Append("ServiceConnectionParams: " + ServiceConnectionParams.LogInfo());
            sb.Append($"{nameof(IsResumedAfterUpdate)}: {IsResumedAfterUpdate}; ");
            sb.Append($"{nameof(IsAutoDbRecoveryMode)}: {IsAutoDbRecoveryMode}; ");
            return sb.ToString();
        }
    }
}
