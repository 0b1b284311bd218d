using System;
using Common;
using ToolControlGUI.CustomText;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Child editor of BaseObjectMainEditor: the custom text (name) of the selected item. The main
    /// editor hands the text over through ItemUpdated; the selection only sets the edit rights.
    /// </summary>
    public class BaseObjectInfoEditor : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        private readonly IDisplayManagerInfo mInfo;
        private readonly Permissions mEditPermission;
        private CustomTextVM mUserText;
        private bool mIsChanged;
        private bool mCanEditInfo;
        #endregion

        public BaseObjectInfoEditor(IDisplayManagerInfo info, Permissions editPermission)
        {
            mInfo = info;
            mEditPermission = editPermission;
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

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

        public CustomTextVM UserText
        {
            get { return mUserText; }
            private set
            {
                if (mUserText != null)
                    RemovePropertyChangeHandler(mUserText);
                mUserText = value;
                mIsChanged = false;
                if (mUserText != null)
                    AddPropertyChangeHandler(mUserText, SetIsChanged);
                OnPropertyChanged(nameof(UserText));
            }
        }

        /// <summary>
        /// Raises Changed on the first edit after a load only.
        /// </summary>
        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Shows the given text; null shows nothing.
        /// </summary>
        public void ItemUpdated(WcfCustomText customText)
        {
            UserText = customText == null ? null : new CustomTextVM(customText, GUIStrings.Name, mInfo);
        }

        /// <summary>
        /// Null when no text is shown.
        /// </summary>
        public WcfCustomText GetCustomTextUpdate()
        {
            return UserText?.GetResult();
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            CanEditInfo = permissions != null && permissions[(int)mEditPermission];
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            UserText = new CustomTextVM(new WcfCustomText(""), GUIStrings.Name, mInfo, true);
            CanEditInfo = true;
        }

        public void Dispose()
        {
            UserText = null;
        }
    }
}
