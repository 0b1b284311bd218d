/*
 * Drives an overlay that collects a new password, and optionally a user name, then hands them to a
 * callback supplied by the caller. The view passes its two PasswordBox controls into
 * ChangeExecute. That method validates in a fixed order, shows the first failure in FeedbackText,
 * and clears both boxes whatever the outcome. On success, Finish runs on a background task with
 * the new SecureString; the cancel command calls Finish directly with a null password. Finish ends
 * the overlay through OnFinished before invoking the callback.
 */
using System.Security;

namespace ToolControlGUI.Shared {
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Common;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;

    using GuiShared;
    using GuiShared.ViewModels;

    public class PasswordChangeOverlayVM : AbstractOverlayVM {
        #region Constructors

        /// <summary>
        /// The 0 goes to the same base parameter that TimedTextOverlayVM fills with its timeout in
        /// seconds. requirePasswordMatch defaults to true, so the confirmation check is skipped
        /// only when a caller passes false.
        /// </summary>
        public PasswordChangeOverlayVM(IDisplayManagerInfo info, string promptText, bool showUserNameFields,
            Action<SecureString, string> callback, bool enforcePasswordRules, bool requirePasswordMatch = true) : base(info, 0) {
            PromptText = promptText;
            RequirePasswordMatch = requirePasswordMatch;
            FeedbackText = string.Empty;
            ShowUserNameFields = showUserNameFields;
            mCallback = callback;
            mEnforcePasswordRules = enforcePasswordRules;
            // Cancel is always enabled and reports a null password, which is how the callback
            // tells a cancellation apart from a change.
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.STRING_TABLE_ENUM_ACTIVE_DIAGS_UNLOADING_SCREEN, HandlerType.DisplayOverlay_UI, true) {
                CanExecuteDelegate = x => { return true;},
                ExecuteDelegate = x => { CancelExecute();}
            };
        }

        #endregion //Constructors

        #region PasswordChangeOverlayVM Properties

        public string PromptText { get; }
        public string FeedbackText {
            get => mFeedbackText;
            set {
                mFeedbackText = value;
                OnPropertyChanged(nameof(FeedbackText));
            }
        }

        public string UserName {
            get => mUserName;
            set {
                mUserName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public bool ShowUserNameFields { get; }

        public bool RequirePasswordMatch { get; }

        #endregion //PasswordChangeOverlayVM Properties

        #region PasswordChangeOverlayVM Commands

        public ICommand CancelCommand { get; }

        #endregion //PasswordChangeOverlayVM Commands

        #region PasswordChangeOverlayVM Methods

        /// <summary>
        /// Execute for new password changes. Checks User name and String lengths
        /// </summary>
        /// <param name="newPwBox">new password box control.
        /// Done this way becuase securepassword is not a dependency property</param>
        /// <param name="confirmPwBox">confirmation password box control </param>
        /// <returns>New Password change overlay return.
        /// 0: CHANGE_PW_OK
        /// 1: CHANGE_PW_FAILED_USERNAME
        /// 2: CHANGE_PW_FAILED_PASSWORD
        /// </returns>
        public int ChangeExecute(PasswordBox newPwBox, PasswordBox confirmPwBox) {
            Log.Write("User input");
            int result;
            // Checks stop at the first failure in this order. A blank user name, tested only when
            // the fields are shown, gives 1. A mismatch gives 2, and a short password also gives
            // 2. For example, with rules enforced, two matching five-character entries pass the
            // match check but fail the length check with PasswordTooShort and 2.
            if (ShowUserNameFields && string.IsNullOrWhiteSpace(mUserName)) {
                Log.Write(Log.Type.Error, "Username is not valid, returning");
                FeedbackText = GUIStrings.UserName + ": " + GUIStrings.CannotBeBlank;
                result = 1;
            }
			else if (RequirePasswordMatch && string.Equals(newPwBox.Password, confirmPwBox.Password, StringComparison.Ordinal) == false) {
                Log.Write(Log.Type.Error, "Passwords do not match, returning");
                FeedbackText = GUIStrings.PasswordsDoNotMatch;
                result = 2;
            }
            else if (mEnforcePasswordRules && newPwBox.Password.Length < 6) {
                Log.Write(Log.Type.Error, "Insufficient password length, returning");
                FeedbackText = GUIStrings.PasswordTooShort;
                result = 2;
            }
            else {
                // SecurePassword is read here, before both boxes are cleared below. Finish goes
                // through ThreadHelper, so 0 is returned without waiting for the callback to run.
                SecureString securePassword = newPwBox.SecurePassword;
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => Finish(securePassword));
                result = 0;
            }

            // Both boxes are cleared on every outcome, so after a failed attempt the user must
            // retype both passwords.
            newPwBox.Clear();
            confirmPwBox.Clear();
            return result;
        }

		private void CancelExecute() {
            Finish(null);
        }

        private void Finish(SecureString result) {
            OnFinished();
            
            // The user name is forwarded only when the fields were shown; otherwise the callback
            // gets null even if UserName holds a value.
            mCallback?.Invoke(result, ShowUserNameFields ? mUserName : null);
        }

        #endregion //PasswordChangeOverlayVM Methods

        #region Member Variables

		private readonly Action<SecureString, string> mCallback;
        private string mFeedbackText;
        private string mUserName;
        private readonly bool mEnforcePasswordRules;
        
        #endregion //Member Variables
    }
}
