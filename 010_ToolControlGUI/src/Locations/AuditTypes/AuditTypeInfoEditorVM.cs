using System;
using System.ComponentModel;
using Common;
using Database;
using Database.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.CustomText;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Child editor of the audit type selected: its settings and its name text.
    /// </summary>
    public class AuditTypeInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        private readonly IDisplayManagerInfo mInfo;
        private WcfAuditType mAuditType;
        private CustomTextVM mNameText;
        private bool mCanEditInfo;
        private bool mIsChanged;
        #endregion

        public AuditTypeInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        public WcfAuditType AuditType
        {
            get { return mAuditType; }
            private set
            {
                if (mAuditType is INotifyPropertyChanged oldItem)
                    RemovePropertyChangeHandler(oldItem);
                mAuditType = value;
                if (mAuditType is INotifyPropertyChanged newItem)
                    AddPropertyChangeHandler(newItem, SetIsChanged);
                OnPropertyChanged(nameof(AuditType));
            }
        }

        public CustomTextVM NameText
        {
            get { return mNameText; }
            private set
            {
                if (mNameText != null)
                    RemovePropertyChangeHandler(mNameText);
                mNameText = value;
                if (mNameText != null)
                    AddPropertyChangeHandler(mNameText, SetIsChanged);
                OnPropertyChanged(nameof(NameText));
            }
        }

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
        /// The audit type as edited, with its name text. Its location, status type and
        /// maintenance type lists are left null, which the updater reads as unchanged.
        /// </summary>
        public WcfAuditTypeUpdate GetUpdate()
        {
            if (NameText != null)
                AuditType.CustomText = NameText.GetResult();
            return new WcfAuditTypeUpdate { AuditType = AuditType };
        }

        private void SetIsChanged()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        private void Show(WcfAuditType auditType, bool[] permissions, bool isNew)
        {
            AuditType = auditType;
            NameText = auditType?.CustomText == null ? null : new CustomTextVM(auditType.CustomText, GUIStrings.Name, mInfo, isNew);
            CanEditInfo = permissions != null && permissions[(int)Permissions.AuditTypesEdit];
            mIsChanged = false;
        }

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            WcfAuditType auditType;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                auditType = new WcfAuditTypeGetter(connection).GetByPrimaryKey(id);
            }
            Show(auditType, permissions, false);
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            Show(new WcfAuditType(-1) { CustomText = new WcfCustomText("") }, permissions, true);
        }

        public void Dispose()
        {
            AuditType = null;
            NameText = null;
        }
        #endregion
    }
}
