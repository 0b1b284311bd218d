using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// Child editor of the employee's own information: the record, the photo, the login password
    /// and the PIN. A new password or PIN is only sent with the next save.
    /// </summary>
    public class EmployeeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        private readonly IDisplayManagerInfo mInfo;
        private WcfEmployee mEmployee;
        private WcfEmployeeAccess mEmployeeAccess;
        private WcfEmployeePin mEmployeePin;
        private WcfEmployeePin mNewPin;
        private string mNewPasswordHash;
        private bool mClearLogin;
        private ImageSource mEmployeeImageSource;
        private bool mCanEditInfo;
        private bool mIsChanged;
        #endregion

        public EmployeeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            ChangePhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorVM_ChangePhotoCommand)
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => new FilePickerOverlayVM($"{GUIStrings.SelectNewValue}: {GUIStrings.Employee}", FilePickerTypes.Image, true, OnNewPhotoSelected, mInfo).Launch()
            };
            ChangePasswordCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorVM_ChangePasswordCommand)
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => new PasswordChangeOverlayVM(mInfo, GUIStrings.ChangePassword, true, OnNewPassword, true).Launch()
            };
            ClearLoginCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorVM_ClearLoginCommand)
            {
                CanExecuteDelegate = x => CanEditInfo && HasLogin,
                ExecuteDelegate = x =>
                {
                    mClearLogin = true;
                    mNewPasswordHash = null;
                    Employee.UserName = null;
                    OnPropertyChanged(nameof(HasLogin));
                    SetIsChanged();
                }
            };
            ChangePinCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorVM_ChangePinCommand)
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => WcfEmployeePinHelper.PromptForNewPinCode(mInfo, Employee, ConditionLocations.EmployeeInfoEditorVM_ChangePinExecute, pin =>
                {
                    mNewPin = pin;
                    OnPropertyChanged(nameof(HasPin));
                    SetIsChanged();
                })
            };
            ClearPinCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeInfoEditorVM_ClearPinCommand)
            {
                CanExecuteDelegate = x => CanEditInfo && HasPin,
                ExecuteDelegate = x =>
                {
                    mNewPin = new WcfEmployeePin(Employee.Id, null) { Delete = true };
                    OnPropertyChanged(nameof(HasPin));
                    SetIsChanged();
                }
            };
        }

        #region Properties
        public WcfEmployee Employee
        {
            get { return mEmployee; }
            private set
            {
                if (mEmployee != null)
                    RemovePropertyChangeHandler(mEmployee);
                mEmployee = value;
                if (mEmployee != null)
                    AddPropertyChangeHandler(mEmployee, SetIsChanged);
                OnPropertyChanged(nameof(Employee));
            }
        }

        public ImageSource EmployeeImageSource
        {
            get { return mEmployeeImageSource; }
            private set
            {
                mEmployeeImageSource = value;
                OnPropertyChanged(nameof(EmployeeImageSource));
            }
        }

        /// <summary>
        /// The photo picked to replace the employee's; null when unchanged.
        /// </summary>
        public string NewImageFilePath { get; private set; }

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        public bool HasLogin => !mClearLogin && (mNewPasswordHash != null || mEmployeeAccess != null);

        public bool HasPin => mNewPin != null ? !mNewPin.Delete : mEmployeePin != null;

        public ICommand ChangePhotoCommand { get; }
        public ICommand ChangePasswordCommand { get; }
        public ICommand ClearLoginCommand { get; }
        public ICommand ChangePinCommand { get; }
        public ICommand ClearPinCommand { get; }
        #endregion

        #region Updates
        /// <summary>
        /// The login to save: null when it was not changed, a deleted access when it was cleared.
        /// </summary>
        public WcfEmployeeAccess GetEmployeeAccessUpdate()
        {
            if (mClearLogin)
                return mEmployeeAccess == null ? null : new WcfEmployeeAccess { EmployeeId = Employee.Id, Delete = true };
            if (mNewPasswordHash == null)
                return null;
            // The service salts and hashes again what it receives.
            return new WcfEmployeeAccess { EmployeeId = Employee.Id, PwHash = mNewPasswordHash };
        }

        /// <summary>
        /// The PIN to save; null when it was not changed.
        /// </summary>
        public WcfEmployeePin GetEmployeePinUpdate()
        {
            return mNewPin;
        }

        private void OnNewPassword(SecureString password, string userName)
        {
            if (password == null)
                return;
            IntPtr unmanaged = Marshal.SecureStringToGlobalAllocUnicode(password);
            try
            {
                // Hashed as the login overlay hashes what the user types.
                mNewPasswordHash = SaltedHasher.GetHash(Marshal.PtrToStringUni(unmanaged), "<password-salt>");
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanaged);
            }
            mClearLogin = false;
            if (!String.IsNullOrWhiteSpace(userName))
                Employee.UserName = userName;
            OnPropertyChanged(nameof(HasLogin));
            SetIsChanged();
        }

        private void OnNewPhotoSelected(string path)
        {
            if (path == null)
                return;
            NewImageFilePath = path;
            EmployeeImageSource = new EmployeeImageGetter(Employee, mInfo, path).ImageSource;
            SetIsChanged();
        }

        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }
        #endregion

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            WcfEmployee employee;
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                employee = new EmployeeDb(connection, false).GetById(id);
                mEmployeeAccess = employee == null ? null : new EmployeeAccessDb(connection).GetById(id);
                mEmployeePin = employee == null ? null : new WcfEmployeePinGetter(connection, null, null).GetByPrimaryKey(id);
            }
            Show(employee, permissions);
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            mEmployeeAccess = null;
            mEmployeePin = null;
            Show(new WcfEmployee { Id = -1, HomeLocationId = homeLocationId }, permissions);
        }

        private void Show(WcfEmployee employee, bool[] permissions)
        {
            Employee = employee;
            mNewPasswordHash = null;
            mNewPin = null;
            mClearLogin = false;
            NewImageFilePath = null;
            EmployeeImageSource = employee == null ? null : new EmployeeImageGetter(employee, mInfo).ImageSource;
            CanEditInfo = permissions != null && permissions[(int)Permissions.EmployeeInfoEdit];
            mIsChanged = false;
            OnPropertyChanged(nameof(HasLogin));
            OnPropertyChanged(nameof(HasPin));
        }

        public void Dispose()
        {
            Employee = null;
        }
        #endregion
    }
}
