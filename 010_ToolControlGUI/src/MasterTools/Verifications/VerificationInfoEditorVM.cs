/*
 * Backs an editor panel for one verification record. It either loads a record from the database by
 * id or builds a blank one, then wraps the record's custom text in a CustomTextVM. A permissions
 * array decides whether editing and the photo commands are enabled. Edits to the record or its
 * text raise Changed once per selection, through a flag that both property setters reset. A picked
 * image file is checked and previewed, and GetUpdate copies the edited text back into the record
 * before returning it.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.CustomText;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        public event Action Changed;
        public event Action ConflictingUpdate;

        #region Private Fields

        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Shared by both change handlers, so Changed fires only on the first edit after a
        /// selection; assigning either Verification or UserText clears it again.
        /// </summary>
        private bool mIsChanged;
        private WcfVerification mVerification;
        private bool mIsNew;
        private CustomTextVM mUserText;
        private ImageSource mVerificationImageSource;
        private bool mCanEditInfo;

        #endregion

        #region Public Properties

        /// <summary>
        /// Set to the picked path once an image passes the format check, and cleared on each new
        /// selection or when the photo is cleared.
        /// </summary>
        public string NewImageFilePath { get; set; }
        public string NewSoundFilePath { get; set; }

        #endregion

        #region VM Construction

        /// <summary>
        /// Both commands report errors through the shared error handler factory as a background
        /// overlay, and their can-execute checks read CanEditInfo and the current record each time
        /// they are queried.
        /// </summary>
        public VerificationInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            ChangePhotoCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.FrmAdminVerifications, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = new(_ => ChangePhotoCanExecute()),
                ExecuteDelegate = new(_ => ChangePhotoExecute()),
            };
            ClearPhotoCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.FrmAdminVerificationsClearPhoto, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = new(_ => ClearPhotoCanExecute()),
                ExecuteDelegate = new(_ => ClearPhotoExecute()),
            };
        }

        /// <summary>
        /// Setting both properties to null detaches the property-change handlers from the current
        /// record and the text view model.
        /// </summary>
        public void Dispose()
        {
            Verification = null;
            UserText = null;
        }

        /// <summary>
        /// Writes the edited text from UserText into the record before returning it; returns null
        /// when no record is loaded, and leaves the record's text unchanged when UserText is null.
        /// </summary>
        public WcfVerification GetUpdate()
        {
            if (Verification != null && UserText != null)
            {
                Verification.CustomText = UserText.GetResult();
            }

            return Verification;
        }

        #endregion

        #region Properties

        public WcfVerification Verification
        {
            get => mVerification;
            // Moves the change handler from the old record to the new one and clears mIsChanged,
            // so edits to a record loaded earlier no longer raise Changed.
            private set
            {
                if (mVerification != null)
                {
                    RemovePropertyChangeHandler(mVerification);
                }
                mVerification = value;
                mIsChanged = false;
                if (mVerification != null)
                {
                    AddPropertyChangeHandler(mVerification, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }
                    });
                }
                OnPropertyChanged(nameof(Verification));
            }
        }

        public bool IsNew
        {
            get => mIsNew;
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        public CustomTextVM UserText
        {
            get => mUserText;
            // Same handler swap as Verification; because SetupPropertiesForNewSelection assigns
            // this after Verification, the flag is reset again once the text view model is in
            // place.
            private set
            {
                if (mUserText != null)
                {
                    RemovePropertyChangeHandler(mUserText);
                }
                mUserText = value;
                mIsChanged = false;
                if (mUserText != null)
                {
                    AddPropertyChangeHandler(mUserText, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }
                    });
                }
                OnPropertyChanged(nameof(UserText));
            }
        }

        public ICommand ChangePhotoCommand { get; }
        public ICommand ClearPhotoCommand { get; }
        public ICommand PlaySoundCommand { get; }
        public ICommand ChangeSoundCommand { get; }
        public ICommand ClearSoundCommand { get; }

        public ImageSource VerificationImageSource
        {
            get => mVerificationImageSource;
            set
            {
                mVerificationImageSource = value;
                OnPropertyChanged(nameof(VerificationImageSource));
            }
        }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds an unsaved record with id -1 and empty custom text; IsNew is set last, after the
        /// properties for the new selection are ready.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            WcfVerification verification = new()
            {
                Id = -1,
                CustomText = new WcfCustomText(-1, string.Empty)
            };
            Verification = verification;
            SetupPropertiesForNewSelection(permissions);
            IsNew = true;
        }

        /// <summary>
        /// IsNew is cleared before the load, and the connection is opened and disposed only around
        /// the single primary-key fetch.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            IsNew = false;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                Verification = new WcfVerificationGetter(connection).GetByPrimaryKey(id);
            }

            SetupPropertiesForNewSelection(permissions);
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Resets the edit permission, the image preview and the pending file paths for every
        /// selection. It then wraps the record's custom text in a new CustomTextVM labelled with
        /// the name string, or clears UserText when there is no record or no text.
        /// </summary>
        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            AssignPermissionsToProperties(permissions);
            VerificationImageSource = null;
            NewImageFilePath = null;
            NewSoundFilePath = null;
            if (Verification?.CustomText != null)
            {
                UserText = new CustomTextVM(Verification.CustomText, GUIStrings.Name, mInfo);
            }
            else
            {
                UserText = null;
            }
        }

        /// <summary>
        /// Reads the flag at the index of Permissions.VerificationsEdit; a null array gives false,
        /// and a non-null array must be long enough to hold that index.
        /// </summary>
        private void AssignPermissionsToProperties(bool[] permissions)
        {
            CanEditInfo = permissions != null && permissions[(int)Permissions.VerificationsEdit];
        }

        #region Commands

        private bool ChangePhotoCanExecute()
        {
            return mVerification != null && CanEditInfo;
        }

        /// <summary>
        /// Clearing is offered only while the record has an ImageUpdated time, which
        /// OnNewPhotoSelected sets and ClearPhotoExecute removes.
        /// </summary>
        private bool ClearPhotoCanExecute()
        {
            return mVerification?.ImageUpdated != null && CanEditInfo;
        }

        /// <summary>
        /// Opens a file picker for an image to open; the chosen path, or null, is passed to
        /// OnNewPhotoSelected.
        /// </summary>
        private void ChangePhotoExecute()
        {
            string title = GUIStrings.SelectNewValue + ": " + GUIStrings.VerificationImage;
            FilePickerTypes filePickerType = FilePickerTypes.Image;
            bool isOpenFile = true;
            new FilePickerOverlayVM(title, filePickerType, isOpenFile, OnNewPhotoSelected, mInfo).Launch();
        }

        /// <summary>
        /// A null path means the picker closed without a selection, and it is only logged.
        /// </summary>
        private void OnNewPhotoSelected(string path)
        {
            if (path != null)
            {
                Log.Write("User selected path " + path);

                VerificationImageGetter imageGetter = new(Verification, mInfo, path);
                ImageSource imageSource = imageGetter.ImageSource;

                // An invalid file shows an error overlay and leaves the record, the pending path
                // and the preview as they were.
                if (imageGetter.InvalidImageFile)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.InvalidFileFormat, ConditionLocations.FrmAdminVerifications, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
                }
                else
                {
                    // Stamps the update time in UTC, trimmed to whole seconds, which also makes
                    // ClearPhotoCanExecute true.
                    Verification.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                    NewImageFilePath = path;
                    VerificationImageSource = imageSource;
                }
            }
            else
            {
                Log.Write("Null path");
            }
        }

        private void ClearPhotoExecute()
        {
            Verification.ImageUpdated = null;
            NewImageFilePath = null;
            // Rebuilds the preview from the record with no file path, after ImageUpdated has been
            // cleared.
            VerificationImageSource = new VerificationImageGetter(Verification, mInfo, null).ImageSource;
        }

        #endregion

        #endregion
    }
}
