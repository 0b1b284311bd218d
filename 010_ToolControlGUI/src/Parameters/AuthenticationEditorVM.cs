/*
 * Edits the authentication settings: the login mode, the list of user domains and the employee
 * credentials sent with a mode change. RefreshDisplay loads server values into backing fields and
 * clears pending credentials. The mode setter and domain deletion go through UpdateIsChanged,
 * which may open the credential prompt; its callback OnLoginSupplied either stores the login or
 * reverts the display. GetUpdate then builds a WcfServiceParameters carrying the mode, the
 * credentials when they were entered or the Windows mode is chosen, and the domain list only if it
 * was edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Principal;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Data;
using Database.Validators;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Parameters
{
    public class AuthenticationEditorVM : AbstractServiceParametersEditorVM
    {
        /// <summary>
        /// Set by adding or deleting a domain and cleared by RefreshDisplay; GetUpdate sends the
        /// domain list only while this is true.
        /// </summary>
        private bool mDomainsChanged;
        /// <summary>
        /// True once the credential prompt returned both a password and a user name; it decides
        /// whether UpdateIsChanged prompts again and whether GetUpdate sends credentials.
        /// </summary>
        private bool mCredentialsEntered;
        private SecureString mNewPassword;
        private string mNewUserName;
        private string mNewDomainName = string.Empty;
        private AuthenticationMode mSelectedMode;
        private string mSelectedDomain;

        public bool CredentialsEntered
        {
            get => mCredentialsEntered;
            set
            {
                mCredentialsEntered = value;
                OnPropertyChanged("CredentialsEntered");
            }
        }

        protected override Permissions CanEditPermission => Permissions.EditAuthentication;

        public AuthenticationEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback) 
        {

            DeleteDomainCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AuthParamsVMDeleteDomainCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => DeleteDomainCanExecute(),
                ExecuteDelegate = x => DeleteDomainExecute()
            };

            AddDomainCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AuthParamsVMAddDomainCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => AddDomainCanExecute(), 
                ExecuteDelegate = x => AddDomainExecute()
            };

            UpdateCredentialsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AuthParamsVMUpdateCredentialsCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => UpdateCredentialsCanExecute(),
                ExecuteDelegate = x => UpdateCredentialsExecute()
            };

            // Domains and its default view are created before the RefreshDisplay call below,
            // because the RefreshDisplay override fills Domains through ClearAndAddRange.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Domains = new ObservableCollectionRange<string>();
                DomainsCollectionView = CollectionViewSource.GetDefaultView(Domains);
            });

            RefreshDisplay();
        }

        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            if (update.AuthenticationParams != null)//make sure it applies to this vm
            {
                base.OnSettingsUpdate(update);
            }//----if it applies------
        }
        protected override bool DiscardUserEditsOnUpdate => true;
            
        /// <summary>
        /// Writes backing fields instead of properties, so loading raises no PropertyChanged, opens
        /// no prompt and does not set IsChanged; pending credentials and any typed domain name are
        /// dropped.
        /// </summary>
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            AuthenticationParameters authParams = serviceParams.AuthenticationParams;

            mSelectedMode = authParams.Mode;

            //Domains
            mDomainsChanged = false;
            mNewDomainName = string.Empty;
            //Credentials
            mNewUserName = null;
            mNewPassword = null;
            mCredentialsEntered = false;

            //Domains
            Domains.ClearAndAddRange ( (authParams.UserDomains?.ToList() ?? new List<string>())  );
        }



        public AuthenticationMode SelectedMode
        {
            get => mSelectedMode;
            // Runs on every assignment, even of the current value, so each selection re-runs the
            // credential flow.
            set
            {
                mSelectedMode = value;
                OnPropertyChanged("SelectedMode");

                if (value == AuthenticationMode.CurrentWindowsUser)
                {
                    new MessageOverlayVM(GUIStrings.CurrentWindowsUserChangePrompt, Info, null).Launch();
                }

                // Passing true opens the credential prompt again for non-Windows modes even when
                // credentials were already entered; for CurrentWindowsUser it only sets IsChanged.
                UpdateIsChanged(true);
            }
        }   

        public ICollectionView DomainsCollectionView { get; private set; }

        public string SelectedDomain
        {
            get => mSelectedDomain;
            set
            {
                if (mSelectedDomain != value)
                {  
                    mSelectedDomain = value;
                    OnPropertyChanged("SelectedDomain");
                }
            }
        }

        public ObservableCollectionRange<string> Domains {get; private set;}

        public string NewDomainName
        {
            get => mNewDomainName;
            set
            {
                mNewDomainName = value;
                OnPropertyChanged("NewDomainName");   
            }
        }

        public ICommand DeleteDomainCommand { get; }

        public ICommand AddDomainCommand { get; }

        public ICommand UpdateCredentialsCommand { get; }

        private bool DeleteDomainCanExecute()
        {
            return CanEditInfo && SelectedDomain != null;
        }   

        /// <summary>
        /// Only UpdateIsChanged(false) marks this change: with no credentials yet and a non-Windows
        /// mode it opens the prompt, and cancelling that prompt while IsChanged is still false
        /// reloads the display, which brings the deleted domain back.
        /// </summary>
        private void DeleteDomainExecute()
        {
            mDomainsChanged = true;
            Domains.Remove(SelectedDomain);
            SelectedDomain = null;
            UpdateIsChanged(false);
        }   
        private bool AddDomainCanExecute()
        {
            return CanEditInfo && !string.IsNullOrEmpty(mNewDomainName);
        }   

        private void AddDomainExecute()
        {
            mDomainsChanged = true;

            // A duplicate shows the NotUnique message and leaves the list and the typed name
            // unchanged.
            if (Domains.Contains(mNewDomainName))
            {
                Log.Write("Domain " + mNewDomainName + " already exists, informing user");
                new MessageOverlayVM(EnumStrings.ValidationErrorTypes_NotUnique,
                    Info).Launch();
                return;
            }
            
            Domains.Add(mNewDomainName);
            

            SelectedDomain = mNewDomainName;
            IsChanged = true;
            // Cleared through the property so the bound text box empties and AddDomainCanExecute
            // turns false until a new name is typed.
            NewDomainName = string.Empty;
        }
        
        protected override ToolControlSystem.Wcf.WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters update = new WcfServiceParameters
            {
                AuthenticationParams = new AuthenticationParameters
                {
                    //we send an empty login to reset if mode selection changed
                    Mode = SelectedMode
                }
            };
            
            // Mode is always sent. Credentials go with it only after a successful prompt, or for
            // CurrentWindowsUser, where they come from the running process and no prompt is
            // needed.
            if (mCredentialsEntered || SelectedMode == AuthenticationMode.CurrentWindowsUser) //if mode changed to windows we have to send login from current user even it credentials are not entered
            {
                update.AuthenticationParams.EmployeeId = Info.CurrentEmployee.Id;
                update.AuthenticationParams.EmployeeUserName = mNewUserName;

                if (SelectedMode == AuthenticationMode.CurrentWindowsUser)
                {
                    string userName;
                    string domain;
                    // Splits the current Windows identity name into user name and domain; for this
                    // mode the domain is carried in Login.
                    Authenticator.GetCurrentWindowsUserNameAndDomain(WindowsIdentity.GetCurrent().Name, out userName, out domain);

                    update.AuthenticationParams.EmployeeUserName = userName;
                    update.AuthenticationParams.Login = domain;
                }
                else
                {
                    string password = SecureStringConverter.SecureStringToString(mNewPassword);

                    // SelfContained sends a salted hash of the password, while DomainBased sends the
                    // plain password; any other non-Windows mode leaves Login unset.
                    if (SelectedMode == AuthenticationMode.SelfContained)
                    {
                        update.AuthenticationParams.Login = SaltedHasher.GetHash(password, "SALT_PLACEHOLDER");
                    }
                    else if (SelectedMode == AuthenticationMode.DomainBased)
                    {
                        update.AuthenticationParams.Login = password;
                    }
                }
            }

            //Domains
            if (mDomainsChanged)
            {
                // Left null when no domain was added or deleted since the last refresh.
                update.AuthenticationParams.UserDomains = Domains.ToArray();
            }
            
            return update;
        }

        /// <summary>
        /// With no credentials yet, or with forceReprompt set, a non-Windows mode opens the
        /// credential prompt and only its callback sets IsChanged; every other case sets IsChanged
        /// directly.
        /// </summary>
        private void UpdateIsChanged(bool forceReprompt)
        {
            if (!CredentialsEntered || forceReprompt)//reprompt skips checking to see if is changed
            {
                if (SelectedMode != AuthenticationMode.CurrentWindowsUser) { UpdateCredentialsExecute(); }
                else                                            { IsChanged = true;           }
            }
            else
            {
                IsChanged = true;
            }
        }

        /// <summary>
        /// Enabled only after a first successful prompt, so this command re-enters credentials; the
        /// first prompt comes from UpdateIsChanged.
        /// </summary>
        private bool UpdateCredentialsCanExecute()
        {
            return CanEditInfo && CredentialsEntered && SelectedMode != AuthenticationMode.CurrentWindowsUser;
        }   

        private void UpdateCredentialsExecute()
        {
            new PasswordChangeOverlayVM(
                Info, 
                GUIStrings.ProvideValidLoginCredentialsToChangePrompt, 
                true, 
                new Action<SecureString, string>(OnLoginSupplied), 
                SelectedMode == AuthenticationMode.SelfContained,
                true).Launch();
        }
        private void OnLoginSupplied(SecureString result, string userName)
        {
            if (result != null && userName != null)
            {
                mNewPassword = result;
                mNewUserName = userName;
            
                CredentialsEntered = true;
                IsChanged = true;
            }
            else
            {
                Log.Write("User did not provide credentials");

                //nothing was really done, make sure IsChanged is still false
                if (!IsChanged)
                {
                    // No other edit set IsChanged, so RefreshDisplay restores the server values
                    // and undoes the selection that opened the prompt.
                    Log.Write("Reverting changes");
                    RefreshDisplay();
                }
            }
        }
    }
}
