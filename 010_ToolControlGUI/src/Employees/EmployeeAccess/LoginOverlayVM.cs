/*
 * Runs an overlay that logs a user in and reports the outcome through a callback. Activate either
 * authenticates silently as the current Windows user or opens a credential prompt. Each prompt
 * answer goes to OnCredentialsProvided, which calls Authenticate against the admin service. It
 * then either finishes or reopens the prompt with feedback text, repeating until authentication
 * succeeds, the user cancels or the service call fails. In self-contained mode passwords are
 * hashed before they are sent. Finish runs OnFinished and then the callback on a background task,
 * passing a user name only when authentication succeeded.
 */
using Database;
using Database.Update;
using GuiShared;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System;
using System.Data.Common;
using System.Security.Principal;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    public class LoginOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        readonly string mInitialUserName;
        readonly bool mUserNameIsLocked;
        readonly IAdminClientService mServiceInterface;
        readonly AuthenticationMode mAuthenticationMode;

        /// <summary>
        /// Receives the authenticated user name, or null on cancel or failure, together with the
        /// condition describing how the login ended.
        /// </summary>
        readonly Action<string, ConditionInfo> mCallback;

        //Main public members
        public string WaitMessage { get { return GUIStrings.PleaseWait; } }

        public LoginOverlayVM(IDisplayManagerBase info, Action<string, ConditionInfo> callback, string initialUserName = null,
            bool userNameIsLocked = false, AuthenticationMode? mode = null)
            : base(info)
        {
            // When no mode is supplied, it is read from the service parameters in the database;
            // the connection is opened and disposed within the constructor.
            if (mode == null)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    connection.Open();
                    mode = new ServiceParametersDb(connection).GetAuthenticationParams().Mode;
                }
            }
            mServiceInterface = info.ServiceInterface;
            mCallback = callback;
            mAuthenticationMode = mode.Value;
            mInitialUserName = initialUserName;
            mUserNameIsLocked = userNameIsLocked;
        }

        public override void Activate()
        {
            // In Windows-user mode no password is typed; the prompt is a fallback for an unusable
            // identity or a user-name mismatch.
            if (mAuthenticationMode == AuthenticationMode.CurrentWindowsUser)
            {
                //Try to get the operating system logged in windows user and if it is not possible
                //then authentication would not be possible
                WindowsIdentity userWindowsIdentity = WindowsIdentity.GetCurrent();
                if (!userWindowsIdentity.IsAuthenticated || userWindowsIdentity.IsAnonymous)
                {
                    Common.Log.Write($"Windows identity {userWindowsIdentity} is not authenticated or is anonymous.  Forcing login credential entry");
                    ShowCredentialPrompt();
                    return;
                }

                string userWindowsIdentityName = userWindowsIdentity.Name;

                // The mismatch check runs only when an initial user name was given and the
                // identity name could be split; if splitting fails, the Windows login still
                // proceeds.
                if (mInitialUserName != null && Authenticator.GetCurrentWindowsUserNameAndDomain(userWindowsIdentityName, out string userName, out string domain) &&
                    !string.Equals(userName, mInitialUserName, StringComparison.OrdinalIgnoreCase))
                {
                    Common.Log.Write($"Windows identity user name {userName} does not match provided username {mInitialUserName}.  Forcing login credential entry");
                    ShowCredentialPrompt();
                    return;
                }

                // Null passwords mark this as a Windows login, which Authenticate later relies on
                // to reduce the identity name to its user-name part.
                OnCredentialsProvided((userWindowsIdentityName, null, null));
                return;
            }

            ShowCredentialPrompt();

            void ShowCredentialPrompt()
            {
                // The overlay itself is activated only on the prompt path; the silent Windows path
                // goes straight to authentication without showing it.
                base.Activate();
                LaunchCredentialInputGetter(mInitialUserName);
            }
        }

        /// <summary>
        /// Chooses the high- or low-resolution prompt by display size; both report back to
        /// OnCredentialsProvided, forming the retry loop. The user name is editable only when it is
        /// not locked and no password change is being requested.
        /// </summary>
        void LaunchCredentialInputGetter(string initialUserName = null, string feedbackText = null, bool isChangePasswordMode = false)
        {
            if (Info.GuiType.DisplayIsLarge())
            {
                new LoginInfoGetterHiResVM(Info, OnCredentialsProvided, initialUsername:initialUserName,
                    userNameCanEdit: !(mUserNameIsLocked || isChangePasswordMode), feedbackText:feedbackText,
                    isChangePasswordMode:isChangePasswordMode)
                    .Launch();
            }
            else
            {
                new LoginInfoGetterLoResVM(Info, OnCredentialsProvided, initialUsername:initialUserName,
                    userNameCanEdit: !(mUserNameIsLocked || isChangePasswordMode), feedbackText:feedbackText,
                    isChangePasswordMode:isChangePasswordMode)
                    .Launch();
            }
        }

        /// <summary>
        /// The tuple holds the user name, current password and new password; a null name is the
        /// prompt's signal that the user cancelled.
        /// </summary>
        void OnCredentialsProvided((string name, string current, string @new) credentials)
        {
            if (credentials.name == null)//The user has cancelled
            {
                Finish(null, new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.Overlay));
                return;
            }

            var (result, resultText, conditionResult) = Authenticate(credentials.name, credentials.current, credentials.@new);

            // A Success condition means only that the service call completed. Any result other
            // than Authenticated reopens the prompt for the same user with feedback text.
            // PasswordChangeRequired switches the prompt into change-password mode, which also
            // locks the user name.
            if(conditionResult.Condition== ConditionCodes.Success)
            {
                if(result == AuthenticationResult.Authenticated)
                    Finish(resultText, conditionResult);
                else
                    LaunchCredentialInputGetter(credentials.name, ConvertResultToFeedbackText(result), result == AuthenticationResult.PasswordChangeRequired);
            }
            else
                Finish(null, conditionResult);
        }

        /// <summary>
        /// Any result value not listed here throws NotImplementedException, so new
        /// AuthenticationResult values need a matching case.
        /// </summary>
        internal static string ConvertResultToFeedbackText(AuthenticationResult authenticationResult)
        {
            switch (authenticationResult)
            {
                case AuthenticationResult.Authenticated: return GUIStrings.Success;
                case AuthenticationResult.PasswordChangeRequired: return GUIStrings.PasswordChangeRequired;
                case AuthenticationResult.NotAuthenticated: return GUIStrings.LoginFailed;
                case AuthenticationResult.AuthenticatedButNotInSystem: return GUIStrings.NotSystemUser;
                case AuthenticationResult.NewPasswordCannotBeBlank: return GUIStrings.PasswordBlank;
                case AuthenticationResult.NewPasswordCannotMatchOldPassword: return GUIStrings.PasswordCantMatchOld;
                case AuthenticationResult.NewPasswordTooShort: return GUIStrings.PasswordTooShort;
                case AuthenticationResult.Error: return GUIStrings.ErrorAtService;
                default:
                    throw new NotImplementedException();
            }
        }

        (AuthenticationResult result, string resultText, ConditionInfo conditionInfo) Authenticate(string logInUserName, string password, string newPassword)
        {
            string userNameResult = null;
            ConditionInfo conditionInfo = null;

            Common.Log.Write("Authenticating user login");

            // In self-contained mode both passwords are hashed locally, so the service receives
            // hashes rather than the typed text.
            if (mAuthenticationMode == AuthenticationMode.SelfContained)
            {
                string passwordHash = SaltedHasher.GetHash(password, "<password-salt>");

                string newPasswordHash = null;
                if (!string.IsNullOrWhiteSpace(newPassword))
                {
                    // A non-blank new password shorter than six characters is rejected before any
                    // service call. The Success condition sends OnCredentialsProvided back to the
                    // prompt with the too-short feedback.
                    if (newPassword.Length < 6)
                        return (AuthenticationResult.NewPasswordTooShort, logInUserName, new ConditionInfo(ConditionCodes.Success, ConditionLocations.Overlay));
                    newPasswordHash = SaltedHasher.GetHash(newPassword, "<password-salt>");
                }
                password = passwordHash;
                newPassword = newPasswordHash;
            }

            // Starts as Error so that, if the service call throws, the result is not Authenticated
            // and no user name is returned.
            AuthenticationResult authenticationResult = AuthenticationResult.Error;
            try
            {
                ServiceOperationWrapper.FaultExceptionToToolControlWrapper
                    (() =>
                    {
                        authenticationResult = mServiceInterface.AdminLogIn(logInUserName, password, newPassword);
                        Common.Log.Write($"Result {authenticationResult}");
                        conditionInfo = new ConditionInfo(ConditionCodes.Success, ConditionLocations.Overlay);
                    });
            }
            catch (ToolControlException ex)
            {
                // A ToolControlException supplies its own condition; any other exception is logged
                // and reported as ServiceInterfaceError.
                conditionInfo = ex.Condition;
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                conditionInfo = new ConditionInfo(ConditionCodes.ServiceInterfaceError, ConditionLocations.Overlay);
            }

            if (authenticationResult == AuthenticationResult.Authenticated)
            {
                // An empty password in Windows-user mode means the name is a Windows identity
                // name, so only its user-name part is returned. Otherwise the name exactly as
                // entered is returned.
                if (mAuthenticationMode == AuthenticationMode.CurrentWindowsUser && string.IsNullOrEmpty(password))
                {
                    Authenticator.GetCurrentWindowsUserNameAndDomain(logInUserName, out string userName, out _);
                    userNameResult = userName;
                }
                else
                    userNameResult = logInUserName;
            }

            return (authenticationResult, userNameResult, conditionInfo);
        }

        void Finish(string userNameResult, ConditionInfo result)
        {
            // OnFinished runs before the callback, and both run on a background task, so the
            // callback does not execute on the caller's thread.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                OnFinished();
                mCallback?.Invoke(userNameResult, result);
            });
        }
    }
}
