/*
 * Backs an editor panel for a certification's name text and its PIN-required flag. ChangeSelection
 * loads a certification by id from the database and CreateNew starts a blank one. Both go through
 * UpdateDisplay, which replaces the text view model and so resets the change flag. The first edit
 * to the text or to PinRequired after that raises Changed once. GetCustomTextUpdate hands back the
 * edited text, and Dispose detaches the text model's handler.
 */
using System;

    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    using Database;
    using GuiShared;

    using Common;
    using ToolControlGUI.AdminClient;
    using ToolControlGUI.CustomText;

    namespace ToolControlGUI.Employees.Certifications
    {
        public class CertificationsInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
        {
            readonly IDisplayManagerInfo mInfo;

            readonly Permissions mEditPermission;

            /// <summary>
            /// Latches on the first edit so Changed fires only once, and is cleared only when
            /// UserText is replaced.
            /// </summary>
            bool mIsChanged;
            bool mCanEditInfo;

            protected void SetIsChanged()
            {
                if (!mIsChanged)
                {
                    mIsChanged = true;
                    Changed?.Invoke();
                }
            }

            public bool CanEditInfo
            {
                get { return mCanEditInfo; }
                set
                {
                    if (mCanEditInfo != value)
                    {
                        mCanEditInfo = value;
                        OnPropertyChanged(nameof(CanEditInfo));
                    }
                }
            }

            ToolControlGUI.CustomText.CustomTextVM mUserText;
            public ToolControlGUI.CustomText.CustomTextVM UserText
            {
                get { return mUserText; }
                private set 
                {
                    // Detach the old text model first, so that edits to a discarded model no
                    // longer mark this editor as changed.
                    if (mUserText != null)
                        RemovePropertyChangeHandler(mUserText);
                    mUserText = value;

                    mIsChanged = false;        // this flag will be set if user make any changes

                    // monitor property change in this object
                    if (mUserText != null)
                        AddPropertyChangeHandler(mUserText, (() => { SetIsChanged(); }));

                    OnPropertyChanged(nameof(UserText));
                }
            }

            /// <summary>
            /// Returns null when no text model is loaded, for example after Dispose or when a
            /// lookup found no certification.
            /// </summary>
            public WcfCustomText GetCustomTextUpdate() { return UserText?.GetResult(); }
           
            bool mPinRequired;
            public bool PinRequired
            {
                get { return mPinRequired; }
                set
                {
                    if (mPinRequired != value)
                    {
                        mPinRequired = value;
                        OnPropertyChanged(nameof(PinRequired));
                        SetIsChanged();
                    }
                }
            }


            void UpdateDisplay(WcfCustomText customText, bool pinRequired, bool canEditInfo, bool isNew = false)
            {
                // A null customText clears UserText; otherwise a fresh CustomTextVM is built, and
                // assigning it through the setter resets the change flag.
                this.UserText = customText == null ? null : new ToolControlGUI.CustomText.CustomTextVM(customText, GUIStrings.Name, mInfo, isNew, 255);
                // Sets the field directly rather than through PinRequired, so a loaded value does
                // not count as a user edit; the binding is then notified by hand.
                mPinRequired = pinRequired;
                OnPropertyChanged(nameof(PinRequired));
                
                this.CanEditInfo = canEditInfo;
            }

            public CertificationsInfoEditorVM(IDisplayManagerInfo info, Permissions editPermission)
            {
                mEditPermission = editPermission;
                mInfo = info;
            }

            public void Dispose()
            {
                // Assigning null runs the UserText setter, which removes the property-change
                // handler from the current text model.
                this.UserText = null;
            }

            public event Action Changed;
            public event Action ConflictingUpdate;

            public void CreateNew(int homeLocationId, bool[] permissions)
            {
                // The location id and permissions are not used here; a new item starts with empty
                // text, no PIN requirement and editing enabled.
                UpdateDisplay(new WcfCustomText(""), false, true, true);
            }

            public void ChangeSelection(int id, bool[] permissions)
            {
                WcfCertification info;
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();

                    // GetByPrimaryKey can yield null; the null checks below then clear the text
                    // and set PinRequired to false.
                    info = new Database.Getters.WcfCertificationGetter(conn, null, null).GetByPrimaryKey(id);
                }

                // A null permissions array allows editing; otherwise the entry at index
                // (int)mEditPermission decides, so if that entry is false the info becomes
                // read-only.
                UpdateDisplay(info?.CustomText, info?.PinRequired ?? false, permissions == null ? true : permissions[(int)mEditPermission]);
            }
        }
    }
