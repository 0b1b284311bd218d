/*
 * View model for a list of known admin service connections, where the user can select one, add a
 * new one, or delete one. The constructor fills ServiceOptions on the UI thread and starts in add
 * mode when the list is empty. The three commands run their work with Task.Run. CreatingNew
 * switches between choosing an existing entry and editing a new one. IsChanged flags that the list
 * was changed by an add or delete, and ErrorDisplay shows why a new entry was rejected.
 */
using Common;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    public class ServiceSelectorVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Used as the initial Port and restored by NewCommandExecute when a new entry is started.
        /// </summary>
        internal const UInt16 DefaultAdminPort = 59008;

        /// <summary>
        /// Created inside the constructor's UI-thread call, so it is not set until that call
        /// returns.
        /// </summary>
        public ObservableCollectionRange<AdminServiceConnectionInfo> ServiceOptions { get; private set; }

        private AdminServiceConnectionInfo mSelectedOption;
        public AdminServiceConnectionInfo SelectedOption
        {
            get
            {
                return mSelectedOption;
            }
            set
            {
                mSelectedOption = value;
                OnPropertyChanged(nameof(SelectedOption));
            }
        }

        private String mComputerName;
        public String ComputerName
        {
            get
            {
                return mComputerName;
            }
            set
            {
                mComputerName = value;
                OnPropertyChanged(nameof(ComputerName));
            }
        }

        private UInt16 mPort = DefaultAdminPort;
        public UInt16 Port
        {
            get
            {
                return mPort;
            }
            set
            {
                mPort = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        private Boolean mUseHttps;
        public Boolean UseHttps
        {
            get
            {
                return mUseHttps;
            }
            set
            {
                mUseHttps = value;
                OnPropertyChanged(nameof(UseHttps));
            }
        }

        private String mFriendlyName;
        public String FriendlyName
        {
            get
            {
                return mFriendlyName;
            }
            set
            {
                mFriendlyName = value;
                OnPropertyChanged(nameof(FriendlyName));
            }
        }

        /// <summary>
        /// Only matters when UseHttps is true. FinishNewCommandExecute ignores the path unless both
        /// flags are set.
        /// </summary>
        private Boolean mIsHttpsServicePathOverridden;
        public Boolean IsHttpsServicePathOverridden
        {
            get { return mIsHttpsServicePathOverridden; }
            set
            {
                // Unlike most setters here, this one raises PropertyChanged only when the value
                // actually changes.
                if (mIsHttpsServicePathOverridden != value)
                {
                    mIsHttpsServicePathOverridden = value;
                    OnPropertyChanged(nameof(IsHttpsServicePathOverridden));
                }
            }
        }

        private String mHttpsServicePath;
        public String HttpsServicePath
        {
            get
            {
                return mHttpsServicePath;
            }
            set
            {
                mHttpsServicePath = value;
                OnPropertyChanged(nameof(HttpsServicePath));
            }
        }

        private Boolean mIsHttpsStreamingPathOverridden;
        public Boolean IsHttpsStreamingPathOverridden
        {
            get { return mIsHttpsStreamingPathOverridden; }
            set
            {
                if (mIsHttpsStreamingPathOverridden != value)
                {
                    mIsHttpsStreamingPathOverridden = value;
                    OnPropertyChanged(nameof(IsHttpsStreamingPathOverridden));
                }
            }
        }

        private String mHttpsStreamingPath;
        public String HttpsStreamingPath
        {
            get
            {
                return mHttpsStreamingPath;
            }
            set
            {
                mHttpsStreamingPath = value;
                OnPropertyChanged(nameof(HttpsStreamingPath));
            }
        }

        /// <summary>
        /// Set to the rejection message by FinishNewCommandExecute and cleared whenever CreatingNew
        /// is assigned.
        /// </summary>
        private String mErrorDisplay;
        public String ErrorDisplay
        {
            get
            {
                return mErrorDisplay;
            }
            set
            {
                mErrorDisplay = value;
                OnPropertyChanged(nameof(ErrorDisplay));
            }
        }

        /// <summary>
        /// Set to true by a delete or a successful add and never reset here, so it reports whether
        /// the list was changed during this session.
        /// </summary>
        private Boolean mIsChanged;
        public Boolean IsChanged
        {
            get
            {
                return mIsChanged;
            }
            set
            {
                mIsChanged = value;
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        private Boolean mCreatingNew;
        public Boolean CreatingNew
        {
            get
            {
                return mCreatingNew;
            }
            // Clears ErrorDisplay on every assignment, so entering or leaving add mode always
            // removes a stale error.
            private set
            {
                ErrorDisplay = null;
                mCreatingNew = value;
                OnPropertyChanged(nameof(CreatingNew));
            }
        }

        public ICommand NewCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand FinishNew { get; }

        /// <summary>
        /// The options list passed in is used to build the observable collection. Entries added or
        /// removed later affect ServiceOptions.
        /// </summary>
        public ServiceSelectorVM(List<AdminServiceConnectionInfo> options)
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ServiceOptions = new ObservableCollectionRange<AdminServiceConnectionInfo>(options);
            });

            // All three commands offload Execute to the thread pool and return at once. CanExecute
            // is evaluated directly against the current state.
            NewCommand = new SimpleCommand()
            {
                CanExecuteDelegate = (x) => { return NewCommandCanExecute(); },
                ExecuteDelegate = (x) => { Task.Run(() => NewCommandExecute()); }
            };
            DeleteCommand = new SimpleCommand()
            {
                CanExecuteDelegate = (x) => { return DeleteCommandCanExecute(); },
                ExecuteDelegate = (x) => { Task.Run(() => DeleteCommandExecute()); }
            };
            FinishNew = new SimpleCommand()
            {
                CanExecuteDelegate = (x) => { return FinishNewCommandCanExecute(); },
                ExecuteDelegate = (x) => { Task.Run(() => FinishNewCommandExecute()); }
            };

            // With no known services there is nothing to select, so the view opens directly in add
            // mode.
            if(ServiceOptions.Count == 0) // never known a service before
            {
                CreatingNew = true;
            }
            else
            {
                SelectedOption = ServiceOptions.First();
            }
        }

        public Boolean NewCommandCanExecute()
        {
            return !CreatingNew;
        }

        /// <summary>
        /// Resets the host, port and both HTTPS paths. FriendlyName, UseHttps and the two override
        /// flags keep their previous values.
        /// </summary>
        public void NewCommandExecute()
        {
            ComputerName = String.Empty;
            Port = DefaultAdminPort;
            HttpsServicePath = null;
            HttpsStreamingPath = null;
            CreatingNew = true;
        }

        /// <summary>
        /// Enabled while adding, so it can act as cancel, or when an existing entry is selected.
        /// </summary>
        public Boolean DeleteCommandCanExecute()
        {
            return CreatingNew || SelectedOption != null;
        }

        public void DeleteCommandExecute()
        {
            // In add mode this only leaves add mode and removes nothing from the list.
            if(CreatingNew)
            {
                CreatingNew = false;
                return;
            }

            ServiceOptions.Remove(SelectedOption);
            IsChanged = true;

            // After removal, selection moves to the first remaining entry. If none remain, add
            // mode starts so the user must enter a service.
            if(ServiceOptions.Count == 0)
            {
                CreatingNew = true;
            }
            else
            {
                SelectedOption = ServiceOptions.First();
            }
        }

        /// <summary>
        /// The host name must be non-blank before Finish is enabled. Other fields are checked only
        /// when the command runs.
        /// </summary>
        public Boolean FinishNewCommandCanExecute()
        {
            return CreatingNew && !String.IsNullOrWhiteSpace(ComputerName);
        }

        public void FinishNewCommandExecute()
        {
           if(CreatingNew)
            {
                // HTTPS paths are passed only when HTTPS and the matching override are both on,
                // with a null path sent as an empty string. Otherwise null is passed.
                AdminServiceConnectionInfo newOption = new AdminServiceConnectionInfo(new ServiceConnectionParameters(ComputerName, Port, UseHttps,
                                                                                                                                UseHttps && IsHttpsServicePathOverridden ? (HttpsServicePath ?? String.Empty) : null, 
                                                                                                                                UseHttps && IsHttpsStreamingPathOverridden ? (HttpsStreamingPath ?? String.Empty) : null),
                                                                                FriendlyName);
                String error = null;
                // The checks run in order and the first failing one names the field. If IsValid
                // fails but no single check does, error becomes an empty string, which still
                // counts as a rejection.
                if (!newOption.IsValid())
                {
                    if(!newOption.IsComputerNameValid())
                    {
                        error = GUIStrings.ServiceHost;
                    }
                    else if(!newOption.IsPortValid())
                    {
                        error = GUIStrings.Port;
                    }
                    else if(!ServiceConnectionParameters.HttpsPathValidator(newOption.HttpsServicePath))
                    {
                        error = GUIStrings.HttpsServicePath;
                    }
                    else if (!newOption.AreHttpsPathsValid())
                    {
                        error = GUIStrings.HttpsStreamingPath;
                    }
                    else
                    {
                        error = String.Empty;
                    }
                }
                // A duplicate is the same host, ignoring case, on the same port. For example,
                // adding "hosta" port 59008 when "HostA" port 59008 exists sets this error and
                // replaces any validation message above.
                if (ServiceOptions.Any(so => ComputerName.Equals(so.ComputerName, StringComparison.OrdinalIgnoreCase) && Port == so.Port))
                {
                    error = GUIStrings.ServiceConnection + "-" + GUIStrings.AlreadyExists;
                }
                // Friendly-name duplicates are checked only when a friendly name was typed. The
                // comparison uses CommonName without case, and this message overrides both earlier
                // ones.
                if (!String.IsNullOrWhiteSpace(FriendlyName) && ServiceOptions.Any(so => newOption.CommonName.Equals(so.CommonName, StringComparison.OrdinalIgnoreCase)))
                {
                    error = GUIStrings.FriendlyName + "-" + GUIStrings.AlreadyExists;
                }

                // Any non-null error, including an empty one, rejects the entry and stays in add
                // mode with the message in ErrorDisplay.
                if (error != null)
                {
                    ConditionInfo info = new ConditionInfo(ConditionCodes.ImproperInput, ConditionLocations.ServiceSelectorVM_FinishNewCommandExecute);
                    ErrorDisplay = info.ShortDisplay + " (" + error + ")";
                    Log.Write(Log.Type.Information, "New option " + ErrorDisplay + ": " + newOption.LogInfo());
                    return;
                }

                // The new entry is added and selected. Leaving add mode also clears any earlier
                // error message.
                ServiceOptions.Add(newOption);
                SelectedOption = newOption;
                IsChanged = true;
                CreatingNew = false;

                Log.Write("New option added: " + newOption.LogInfo());
            }
        }
    }
}
