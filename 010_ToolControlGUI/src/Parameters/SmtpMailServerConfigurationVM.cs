/*
 * A view model for editing the SMTP mail server settings. The current SmtpParameters object is
 * shown as EmailParameters, and any edit to it marks the editor as changed. A new password is kept
 * apart from the parameters as plain text, set through a password overlay. GetUpdate hands both
 * the parameters and that password to a ServiceParameterGuiUpdater through a callback. A test
 * email can be sent only when the saved settings are enabled and unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class SmtpMailServerConfigurationVM : AbstractServiceParametersEditorVM
    {
        private SmtpParameters mEmailParameters;
        private string mUpdatedSmtpPassword;

        public SmtpParameters EmailParameters
        {
            get => mEmailParameters;
            // Moves the change handler from the old parameters object to the new one. After that,
            // only edits to the current object raise IsChanged.
            set
            {
                if (value != mEmailParameters)
                {
                    if (mEmailParameters != null)
                        RemovePropertyChangeHandler(mEmailParameters);
                    mEmailParameters = value;
                    if (mEmailParameters != null)
                        AddPropertyChangeHandler(mEmailParameters, () => IsChanged = true);
                    OnPropertyChanged();
                }
            }
        }

        protected override Permissions CanEditPermission => Permissions.ToolSettings_SmtpServer;

        public SmtpMailServerConfigurationVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();

            // Both commands send failures to the error handler factory, to be shown as an overlay,
            // each with its own condition location.
            ChangePasswordCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Code_04DD, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => ChangePasswordCanExecute(),
                ExecuteDelegate = (x) => ChangePasswordExecute()
            };

            SendTestEmailCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Code_0216, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => SendTestEmailCommandCanExecute(),
                ExecuteDelegate = (x) => SendTestEmailCommandExecute()
            };
        }

        /// <summary>
        /// Detaches the change handler from the current parameters before the base dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (mEmailParameters != null)
                RemovePropertyChangeHandler(mEmailParameters);
            base.Dispose();
        }

        /// <summary>
        /// Only updates that carry SMTP parameters reach the base handling. Any other settings
        /// update is ignored by this editor.
        /// </summary>
        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            if (update.SmtpParams != null)
                base.OnSettingsUpdate(update);
        }

        protected override bool DiscardUserEditsOnUpdate => true;

        /// <summary>
        /// A refresh drops any password entered but not yet sent, so a null password means no new
        /// password is pending.
        /// </summary>
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            EmailParameters = serviceParams.SmtpParams;
            mUpdatedSmtpPassword = null;
        }

        #region Commands

        /// <summary>
        /// This <see cref="ICommand"/> opens a password change overlay for the mail server account.
        /// </summary>
        public ICommand ChangePasswordCommand { get; private set; }

        private bool ChangePasswordCanExecute()
        {
            return CanEditInfo;
        }

        private void ChangePasswordExecute()
        {
            // The third argument is true when no user name is set yet. In that case
            // OnPasswordChanged takes the user name returned by the overlay.
            var vm = new PasswordChangeOverlayVM(Info, GUIStrings.NewPassword, string.IsNullOrWhiteSpace(EmailParameters.UserName), OnPasswordChanged, false, true);
            vm.Launch();
        }

        /// <summary>
        /// A null result is only logged. An empty password clears the pending password and raises a
        /// FieldCannotBeBlank validation error for the SMTP password field. The Get call builds a
        /// delegate, and the trailing () runs it at once.
        /// </summary>
        private void OnPasswordChanged(SecureString result, string userName)
        {
            if (result != null)
            {
                // The overlay's user name is used only when none is set. An existing user name is
                // never overwritten here.
                if (string.IsNullOrWhiteSpace(EmailParameters.UserName))
                {
                    EmailParameters.UserName = userName;
                }

                if (result.Length > 0)
                {
                    mUpdatedSmtpPassword = result.SecureStringToString();
                    IsChanged = true;//mark changes so the update happens but password stays updated.

                }
                else
                {
                    mUpdatedSmtpPassword = null;
                    Info.ErrorHandlerFactory.Get(() => { throw new ToolControlValidationException(ConditionLocations.Code_0192, new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.SmtpPassword, string.Empty, null) }); }, ConditionLocations.Code_0192)();
                }
            }
            else
                Log.Write("Null username or password");
        }

        #region Test Email Auth

        /// <summary>
        /// This <see cref="ICommand"/> notifies the server to send a test email.
        /// </summary>
        public ICommand SendTestEmailCommand { get; private set; }

        private bool SendTestEmailCommandCanExecute()
        {
            // True only when SMTP is enabled, there are no unsaved edits, and the current employee
            // has an email address. For example, Enable true, IsChanged false and Email "" gives
            // false.
            return !(!EmailParameters.Enable || IsChanged || string.IsNullOrWhiteSpace(Info.CurrentEmployee.Email));
        }

        private void SendTestEmailCommandExecute()
        {
            if (Info.ServiceInterface != null)
            {
                Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.Code_0216,
                    () =>
                    {
                        // The subject is the service name, a dash and the test word; a null
                        // ServiceInfo leaves just the dash and the test word. The single recipient
                        // is the current employee.
                        Info.ServiceInterface.SendEmail(Info.ServiceInfo?.ServiceName + "-" + GUIStrings.Test,
                            GUIStrings.SendTestEmail + Environment.NewLine + GUIStrings.From + ": " + Info.CurrentEmployee.DisplayName,
                            new[] { Info.CurrentEmployee.Email });
                    });
                new MessageOverlayVM(GUIStrings.TestEmailRequested, Info).Launch();
            }
            else
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Code_003F, ConditionLocations.Code_0216, GUIStrings.ServiceConnectionError));
        }

        #endregion

        #endregion
        /// <summary>
        /// Not supported here; the callback overload below builds the update, since it must carry
        /// the password as well.
        /// </summary>
        protected override WcfServiceParameters GetUpdate()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This is done here because Mailer password is WPF control
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var updater = new WcfServiceParameters();
            // When SMTP is disabled, empty SmtpParameters are sent with an empty password instead
            // of a null one.
            if (EmailParameters.Enable)
            {
                updater.SmtpParams = EmailParameters;
            }
            else
            {
                updater.SmtpParams = new SmtpParameters();
                mUpdatedSmtpPassword = string.Empty;
            }
            callback(new ServiceParameterGuiUpdater(updater, mUpdatedSmtpPassword));
        }
    }
}
