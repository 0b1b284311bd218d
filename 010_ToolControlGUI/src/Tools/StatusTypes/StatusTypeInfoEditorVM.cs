using System;
using Common;
using Database;
using Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.CustomText;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.StatusTypes
{
    /// <summary>
    /// Child editor of the status type selected: its settings, name and abbreviation.
    /// </summary>
    public class StatusTypeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        private readonly IDisplayManagerInfo mInfo;
        private WcfStatusType mStatusType;
        private CustomTextVM mNameText;
        private CustomTextVM mAbbrevText;
        private bool mCanEditInfo;
        private bool mIsChanged;
        #endregion

        public StatusTypeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public WcfStatusType StatusType
        {
            get { return mStatusType; }
            private set
            {
                mStatusType = value;
                OnPropertyChanged(nameof(StatusType));
            }
        }

        public CustomTextVM NameText
        {
            get { return mNameText; }
            private set { mNameText = SetText(mNameText, value, nameof(NameText)); }
        }

        public CustomTextVM AbbrevText
        {
            get { return mAbbrevText; }
            private set { mAbbrevText = SetText(mAbbrevText, value, nameof(AbbrevText)); }
        }

        private CustomTextVM SetText(CustomTextVM oldText, CustomTextVM newText, string propertyName)
        {
            if (oldText != null)
                RemovePropertyChangeHandler(oldText);
            if (newText != null)
                AddPropertyChangeHandler(newText, SetIsChanged);
            OnPropertyChanged(propertyName);
            return newText;
        }

        /// <summary>
        /// Protected status types are shown but not edited.
        /// </summary>
        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        /// <summary>
        /// The status type as edited, with its texts.
        /// </summary>
        public WcfStatusType GetUpdateInfo()
        {
            if (NameText != null)
                StatusType.NameText = NameText.GetResult();
            if (AbbrevText != null)
                StatusType.AbbrevText = AbbrevText.GetResult();
            return StatusType;
        }

        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            WcfStatusType statusType;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                statusType = new WcfStatusTypeGetter(connection).GetByPrimaryKey(id);
            }
            StatusType = statusType;
            NameText = statusType?.NameText == null ? null : new CustomTextVM(statusType.NameText, GUIStrings.Name, mInfo);
            AbbrevText = statusType?.AbbrevText == null ? null : new CustomTextVM(statusType.AbbrevText, GUIStrings.Abbreviation, mInfo);
            CanEditInfo = statusType != null && !statusType.Protected && permissions != null && permissions[(int)Permissions.SystemConfigEdit];
            mIsChanged = false;
        }

        /// <summary>
        /// Status types are not created here; there is a fixed set of them.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            NameText = null;
            AbbrevText = null;
        }
        #endregion
    }
}
