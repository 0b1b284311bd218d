/*
 * Runs a sign-in or password-change prompt as a chain of single-value overlays instead of one
 * form. Each step launches an overlay whose callback stores the entered value in a field and calls
 * AdvanceState, which picks the next VmStates value and calls ExecuteCurrentStateAction to launch
 * that step's overlay. A null value from any prompt ends the chain at Finish, which closes this
 * overlay and hands the caller a (username, old password, new password) tuple. Nulls in that tuple
 * mean the flow was abandoned.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    /// <summary>
    /// view model that for environments that don't have the capacity for using the full qwerty keyboards from XBox etc, which should
    /// send one request at a time, and assume that the user is starting with a blank value in the local overlay.
    /// </summary>
    internal class LoginInfoGetterLoResVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        /// <summary>
        /// Receives the collected values once, from Finish. On abandoned paths, AdvanceState nulls
        /// the fields first, so for example a cancelled current-password prompt yields (null, null,
        /// null).
        /// </summary>
        private readonly Action<(string username, string oldpassword, string newpassword)> mCallback;
        public string WaitMessage { get; } = GUIStrings.PleaseWait;
        private readonly bool mUserNameCanEdit;
        private readonly string mFeedbackText;
        private readonly bool mIsPasswordChangeMode;

        /// <summary>
        /// Steps of the flow; mCurrentState holds the one whose overlay is open or about to open.
        /// </summary>
        private enum VmStates
        {
            ShowFeedback, EnterUserName, EnterCurrentPassword, EnterNewPassword, ConfirmNewPassword, ShowNewPasswordMisMatchWarning, Finish
        }

        private string mPasswordPromptText;
        private bool mUserCancelled;
        private string mUserName;
        private VmStates mCurrentState;
        private string mOldPassword;
        private string mNewPassword;
        private string mConfirmedPassword;

        public LoginInfoGetterLoResVM(IDisplayManagerBase info, Action<(string username, string oldpassword, string newpassword)> callback, string initialUsername = null,
            bool userNameCanEdit = true, string feedbackText = null, bool isChangePasswordMode = false) : base(info)
        {
            mFeedbackText = feedbackText;
            mCallback = callback;
            mUserName = initialUsername ?? String.Empty;
            mUserNameCanEdit = userNameCanEdit;
            mIsPasswordChangeMode = isChangePasswordMode;
        }

        /// <summary>
        /// The state is reset to ShowFeedback on every activation, and the first step runs before
        /// base.Activate. With no feedback text, that first step advances straight into the next
        /// prompt.
        /// </summary>
        public override void Activate()
        {
            mCurrentState = VmStates.ShowFeedback;
            ExecuteCurrentStateAction();
            base.Activate();
        }

        /// <summary>
        /// Only launches overlays; it never changes mCurrentState itself. The three password states
        /// share PromptForPassword and differ only in the prompt text set beforehand. The default
        /// branch throws for any enum value without a case.
        /// </summary>
        private void ExecuteCurrentStateAction()
        {
            switch (mCurrentState)
            {
                case VmStates.ShowFeedback:
                    ShowUserFeedback();
                    break;
                case VmStates.EnterUserName:
                    PromptForUserName();
                    break;
                case VmStates.EnterCurrentPassword:
                    mPasswordPromptText = mIsPasswordChangeMode ? GUIStrings.EnterPreviousPasswordPrompt : GUIStrings.PasswordEnter;
                    PromptForPassword();
                    break;
                case VmStates.EnterNewPassword:
                    mPasswordPromptText = GUIStrings.NewPassword;
                    PromptForPassword();
                    break;
                case VmStates.ConfirmNewPassword:
                    mPasswordPromptText = GUIStrings.ReEnterNewPassword; 
                    PromptForPassword();
                    break;
                case VmStates.ShowNewPasswordMisMatchWarning:
                    ShowPasswordMismatchFeedback();
                    break;
                case VmStates.Finish:
                    Finish();
                    break;
                default: 
                    throw new NotImplementedException(mCurrentState.ToString());
            }
        }

        /// <summary>
        /// Called from every overlay callback. It decides the next state from the current one plus
        /// the stored results, then immediately runs that state's action. A null result is treated
        /// as cancellation: the fields gathered so far are cleared before jumping to Finish.
        /// </summary>
        private void AdvanceState()
        {
            switch (mCurrentState)
            {
                case VmStates.ShowFeedback:
                    // Set when the user picked Cancel on the feedback dialog.
                    if (mUserCancelled)
                    {
                        mUserName = null;
                        mOldPassword = null;
                        mNewPassword = null;
                        mCurrentState = VmStates.Finish;
                    }
                    else if (mIsPasswordChangeMode || !mUserNameCanEdit)
                    {
                        mCurrentState = VmStates.EnterCurrentPassword;
                    }
                    else
                    {
                        mCurrentState = VmStates.EnterUserName;
                    }
                    break;
                case VmStates.EnterUserName:
                    if (mUserName != null)
                    {
                        mCurrentState = VmStates.EnterCurrentPassword;
                    }
                    else
                    {
                        mCurrentState = VmStates.Finish;
                    }
                    break;
                case VmStates.EnterCurrentPassword:
                    if (mOldPassword != null)
                    {
                        if (mIsPasswordChangeMode)
                        {
                            mCurrentState = VmStates.EnterNewPassword;
                        }
                        else
                        {
                            mCurrentState = VmStates.Finish;
                        }
                    }
                    else
                    {
                        mUserName = null;
                        mCurrentState = VmStates.Finish;
                    }
                    break;
                case VmStates.EnterNewPassword:
                    if (mNewPassword != null)
                    {
                        mCurrentState = VmStates.ConfirmNewPassword;
                    }
                    else
                    {
                        mUserName = null;
                        mOldPassword = null;
                        mCurrentState = VmStates.Finish;
                    }
                    break;
                case VmStates.ConfirmNewPassword:
                    if (mConfirmedPassword == null)
                    {
                        mNewPassword = null;
                        mCurrentState = VmStates.Finish;
                    }
                    else if (string.Equals(mNewPassword, mConfirmedPassword))
                    {
                        mCurrentState = VmStates.Finish;
                    }
                    else
                    {
                        mNewPassword = null;
                        mConfirmedPassword = null;
                        mCurrentState = VmStates.ShowNewPasswordMisMatchWarning;
                    }
                    break;
                case VmStates.ShowNewPasswordMisMatchWarning:
                    mCurrentState = VmStates.EnterNewPassword;
                    break;
            }
            ExecuteCurrentStateAction();
        }

        /// <summary>
        /// With no feedback text, the dialog is skipped and the flow moves on as if Retry were
        /// chosen, since mUserCancelled is still false. In change mode, a fixed password-change
        /// message replaces the supplied feedback text.
        /// </summary>
        private void ShowUserFeedback()
        {
            if(string.IsNullOrEmpty(mFeedbackText))
            {
                AdvanceState();
                return;
            }
            var message = mIsPasswordChangeMode ? GUIStrings.PasswordChangeRequiredToContinuePrompt : mFeedbackText;
            var retryActionName = mIsPasswordChangeMode ? GUIStrings.ChangePassword : GUIStrings.Retry;
            var cancelActionName = GUIStrings.Cancel;
            var overlayVm = new DialogOverlayVM(message, Info, OnUserFeedbackResponse, retryActionName, cancelActionName);
            overlayVm.Launch();
        }

        private void OnUserFeedbackResponse(bool retry)
        {
            mUserCancelled = !retry;
            AdvanceState();
        }

        private void PromptForUserName()
        {
            // The keyboard starts prefilled with the current username and rejects blank or
            // whitespace-only entries through CannotBeBlankValidator.
            var touchKeyboardVm = new TouchScreenKeyboardOverlayVM(Info, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.EnterAdminLoginUserName, mUserName, OnUserNameResponse,55,CannotBeBlankValidator);
            touchKeyboardVm.Launch();
        }

        bool CannotBeBlankValidator(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        private void OnUserNameResponse(string result)
        {
            mUserName = result;
            AdvanceState();
        }

        private void PromptForPassword()
        {
            var touchKeyboardVm = new TouchScreenKeyboardOverlayPwBoxVM(Info, mPasswordPromptText, OnPasswordResponse);
            touchKeyboardVm.Launch();
        }

        /// <summary>
        /// The result is routed by mCurrentState, so the state must not change between launching
        /// the password overlay and this callback.
        /// </summary>
        private void OnPasswordResponse(string result)
        {
            if (mCurrentState == VmStates.EnterCurrentPassword)
            {
                mOldPassword = result;
            }
            else if (mCurrentState == VmStates.EnterNewPassword)
            {
                mNewPassword = result;
            }
            else if (mCurrentState == VmStates.ConfirmNewPassword)
            {
                mConfirmedPassword = result;
            }
            AdvanceState();
        }

        private void ShowPasswordMismatchFeedback()
        {
            var messageVm = new MessageOverlayVM(GUIStrings.PasswordsDoNotMatch, Info, OnShowPasswordMismatchFeedbackResponse);
            messageVm.Launch();
        }

        /// <summary>
        /// The only exit from the mismatch warning; AdvanceState sends it back to EnterNewPassword.
        /// </summary>
        private void OnShowPasswordMismatchFeedbackResponse()
        {
            AdvanceState();
        }

        /// <summary>
        /// The overlay is finished before the callback runs, so the caller sees it already closed.
        /// </summary>
        private void Finish()
        {
            OnFinished();
            mCallback?.Invoke((mUserName, mOldPassword, mNewPassword));
        }
    }
}
