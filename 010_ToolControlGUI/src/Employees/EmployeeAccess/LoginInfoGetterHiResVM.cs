using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ConditionLocations = ToolControlSystem.Enums.ConditionLocations;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    /// <summary>
    /// view model used to present the multiple descrete pages of prompts for an access login: username, password, [old+new password...]
    /// the full flow is managed by this set of VMs, typically launched from ShellVM
    /// and assigns a callback to get called back once flow is complete.
    /// This specific class is intended for when the XBox or other hireres keyboard is available to the user
    /// </summary>
    internal class LoginInfoGetterHiResVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        public bool UserNameCanEdit { get; }

        /// <summary>
        /// the main content prompt the user will see when asked. Optional that this contain data collection instructions, but it must explain why app opened this window (a restart of data collection is required)
        /// </summary>
        
        public string PromptText { get; }

        /// <summary>
        /// display to the user any issues
        /// </summary>
        private string mFeedbackText;

        public string FeedbackText
        {
            get => mFeedbackText;

            set
            {
                mFeedbackText = value;
                OnPropertyChanged(nameof(FeedbackText));
            }
        }

        #region Username

        private string mUserName;

        /// <summary>
        /// value only updated after Finish() is called, and the user stopped modifying it
        /// </summary>
        public string UserName
        {
            get => mUserName; set
            {
                mUserName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        #endregion //Username

        #region Password

        /// <summary>
        /// display the top-most prompt field
        /// </summary>
        public bool IsChangingPassword { get; }

        #endregion //Password

        #region CancelCommand

        /// <summary>
        /// something is wrong, or the user has changed their mind/remembered a password to not bothered to finish entering all required values.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand { get; }

        /// <summary>
        /// delegate for CancelCommand
        /// </summary>
        private void CancelCommandExecute()
        {
            // Cancel reports all three values as null, which lets the caller tell it apart from a
            // confirmed entry.
            mCallback?.Invoke((null, null, null));
            FinishType = OverlayFinishTypes.UserCancel;
            OnFinished();
        }

        #endregion // CancelCommand

        #region Constructor
        private readonly Action<(string username, string oldpassword, string newpassword)> mCallback;

        public LoginInfoGetterHiResVM(IDisplayManagerBase info, Action<(string username, string oldpassword, string newpassword)> callback, string initialUsername = null, bool userNameCanEdit = true, string feedbackText = null, string promptTextOverride = null,
            bool isChangePasswordMode = false) : base(info)
        {
            PromptText = promptTextOverride ?? GUIStrings.EnterLoginCredentials;
            FeedbackText = feedbackText ?? String.Empty;
            mCallback = callback;
            UserName = initialUsername ?? string.Empty;
            UserNameCanEdit = userNameCanEdit;
            IsChangingPassword = isChangePasswordMode;
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.LoginInfoGetterVm_Cancel, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) =>
                {
                    return true;
                },
                ExecuteDelegate = (x) =>
                {
                    CancelCommandExecute();
                }
            };
        }

        #endregion // constructor

        #region Button Finished

        public void Finish(List<PasswordBox> pwBoxes)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolControlGuiEmployeesEmployeeAccessLoginInfoGetterHiResVm,
                Info,
                () =>
                    {
                        // An empty user name clears every password box, so the user must retype
                        // the passwords after entering a name.
                        if (String.IsNullOrEmpty(mUserName))
                        {
                            FeedbackText = GUIStrings.EnterUserName;
                            ClearAllPasswords();
                            return;
                        }

                        string newPassword = null;
                        if (IsChangingPassword)
                        {
                            // In change-password mode the boxes are expected in the order old,
                            // new, confirm, which takes at least three entries. Otherwise only
                            // index 0 is read.
                            newPassword = pwBoxes[1].Password;
                            var confirmPassword = pwBoxes[2].Password;

                            if (!String.Equals(newPassword, confirmPassword))
                            {
                                Common.Log.Write(Common.Log.Type.Debug, "New passwords do not match, returning");
                                // The mismatch message is appended only if it is not already at
                                // the end, so repeated failures do not stack copies of it.
                                if (!FeedbackText.EndsWith(GUIStrings.PasswordsDoNotMatch))
                                {
                                    FeedbackText += "\n" + GUIStrings.PasswordsDoNotMatch;
                                }
                                ClearAllPasswords();
                                return;
                            }
                        }
                        // In login mode newPassword stays null, which tells the caller no password
                        // change was requested.
                        var oldPassword = pwBoxes[0].Password;

                        // The passwords are copied into locals before the boxes are cleared,
                        // because clearing first would lose the values passed to the callback.
                        ClearAllPasswords();
                        FinishType = OverlayFinishTypes.Accept;
                        // The overlay closes first and the callback then runs as a background
                        // task, so slow credential checks do not block the UI thread.
                        ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolControlGuiEmployeesEmployeeAccessLoginInfoGetterHiResVm2, Info, () =>
                        {
                            OnFinished();
                            mCallback?.Invoke((UserName, oldPassword, newPassword));
                        });

                        // Every failure path and the success path call this, so no typed password
                        // is left on screen once Finish returns.
                        void ClearAllPasswords()
                        {
                            foreach (var pwBox in pwBoxes)
                            {
                                pwBox.Clear();
                            }
                        }
                    });
        }

        #endregion // button finished
    }
}
