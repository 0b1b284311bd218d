/*
 * Edits the device service lockout settings and the device service access password. Attempt count
 * and lockout minutes are held as text, so ValidateProperty can report both non-integer input and
 * range errors. The password comes from a prompt, must parse as an unsigned integer and is kept
 * only as its salted hash. GetUpdate refuses to build an update while validation errors exist;
 * otherwise it sends the flag, the parsed numbers and the hash, which RefreshDisplay clears on
 * every reload.
 */
using System;
using System.Security;
using System.Windows.Input;
using Common;
using Database.Validators;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class DeviceServiceAccessEditorVM : AbstractServiceParametersEditorVM
    {
        private bool mServiceLockoutEnabled;
        private string mAllowedAttempts;
        /// <summary>
        /// Salted hash of a password accepted since the last reload; it is null until then and is
        /// sent as-is in Access.
        /// </summary>
        private string mAccessHashed;
        private string mLockoutDurationMinutes;

        protected override Permissions CanEditPermission => Permissions.EditDeviceAccess;

        public DeviceServiceAccessEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            ChangePasswordCommand = new AdvancedCommand((info.ErrorHandlerFactory), ConditionLocations.AuthParamsVMChangePasswordCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => ChangePasswordCanExecute(),
                ExecuteDelegate = x => ChangePasswordExecute()
            };

            RefreshDisplay();
        }

        /// <summary>
        /// Only updates that carry DeviceServiceParams refresh this editor; updates for other
        /// parameter groups are ignored here.
        /// </summary>
        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            if (update.DeviceServiceParams != null)//make sure it applies to this vm
            {
                base.OnSettingsUpdate(update);
            }//---------------if is was about this option ----------------
        }
        protected override bool DiscardUserEditsOnUpdate => true;

        //---------Methods---------
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            DeviceServiceLockoutParameters devSVParams = serviceParams.DeviceServiceParams;

            mServiceLockoutEnabled = devSVParams.Enabled;
            // The numbers are turned into text for the bound fields and parsed back in GetUpdate.
            mAllowedAttempts = devSVParams.AllowedAttempts.ToString();
            mLockoutDurationMinutes = devSVParams.LockoutDuration.ToString();
            //
            mAccessHashed = null; //has to be set again


            // Errors left over from text the user typed no longer apply to the reloaded values,
            // and they would otherwise make GetUpdate throw.
            ClearValidationErrors();
        }
        //Properties

        public bool ServiceLockoutEnabled
        {
            get => mServiceLockoutEnabled;
            set
            {
                mServiceLockoutEnabled = value;
                IsChanged = true;
                OnPropertyChanged("ServiceLockoutEnabled");
            }
        }

        public string AllowedAttempts
        {
            get => mAllowedAttempts;
            set
            {
                mAllowedAttempts = value;
                IsChanged = true;
                OnPropertyChanged("AllowedAttempts");
            }
        }

        public string LockoutDurationMinutes
        {
            get => mLockoutDurationMinutes;
            set
            {
                mLockoutDurationMinutes = value;
                IsChanged = true;
                OnPropertyChanged("LockoutDurationMinutes");
            }
        }

        public ICommand ChangePasswordCommand { get; }

        //----Access -----
        private bool ChangePasswordCanExecute()
        {
            return CanEditInfo;
        }

        private void ChangePasswordExecute()
        {
            new PasswordChangeOverlayVM(Info, GUIStrings.NewPassword, false, new Action<SecureString, string>(OnPasswordChanged), true, true).Launch();
        }

        private void OnPasswordChanged(SecureString result, string userName)
        {
            if (result != null)//if user provided a change we will accept
            {
                //store the password temporaily, we will add it in for the update package
                string password = SecureStringConverter.SecureStringToString(result);

                //if numeric must be positive
                if(uint.TryParse(password, out uint numericacPassword))
                {
                    // Only text that uint.TryParse accepts is hashed. For example, "1234" is
                    // stored as its salted hash, while "-5" or "12a" clears any earlier hash and
                    // shows the positive-number message.
                    mAccessHashed = DeviceServiceAccessHelper.GetSaltAndHash(password);

                    IsChanged = true;

                    return;//good
                }
                else
                {
                    //numeric is invalid
                    mAccessHashed = null;

                    new MessageOverlayVM(GUIStrings.DeviceServiceAccess + ": " + GUIStrings.ValueMustBePositiveNumber, Info).Launch();
                }

                return;
            }
            //else user supplied nothing, no changes
            Log.Write("Null password");           
        }

        //--------Update---------
        protected override WcfServiceParameters GetUpdate()
        {
            //--------check for validation
            if(HasValidationErrors())
            {
                // The int.Parse calls below rely on this check: text that fails the integer parse
                // in ValidateProperty yields an InvalidType error, and that error stops the update
                // here.
                throw new ToolControlValidationException(ConditionLocations.ValidateOnGetUpdateDeviceServiceLockoutParameter, GetValidationErrors());
            }
            //-----------regular---------
            return new WcfServiceParameters
            {
                DeviceServiceParams = new DeviceServiceLockoutParameters
                {
                    Access = mAccessHashed,
                    Enabled = ServiceLockoutEnabled,
                    AllowedAttempts = int.Parse(AllowedAttempts),
                    LockoutDuration = int.Parse(LockoutDurationMinutes)
                }
            };
        }
        //---validation override-----
        protected override ValidationError ValidateProperty(string propertyName)
        {
            // Returns null for properties without checks. Non-integer text gives an InvalidType
            // error carrying the raw text, and an integer is passed to the lockout validator,
            // which supplies ve.
            ValidationError ve = null;

            switch (propertyName)
            {
                case nameof(AllowedAttempts):

                    if(!int.TryParse(AllowedAttempts, out int allowedAttempts))
                    {
                        ve = new ValidationError(-1, ValidationErrorTypes.InvalidType, FieldTypes.IntegerMinAttemptsAllowed, AllowedAttempts);
                    }
                    else
                    {
                        DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutAttempts(allowedAttempts, out ve);
                    }   
                    break;
                case nameof(LockoutDurationMinutes):

                    if (!int.TryParse(LockoutDurationMinutes, out int lockoutDurationMinute ))
                    {
                        ve = new ValidationError(-1, ValidationErrorTypes.InvalidType, FieldTypes.IntegerDeviceLockoutMinutes, LockoutDurationMinutes);
                    }
                    else
                    {
                        DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutDuration(lockoutDurationMinute, out ve);
                    }
                    break;
            }
            return ve;
        }
    }
}
