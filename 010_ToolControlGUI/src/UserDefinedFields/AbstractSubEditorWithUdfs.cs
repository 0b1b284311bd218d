using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI.UserDefinedFields
{
    /// <summary>
    /// Base of the child editors whose object has user defined fields: keeps the displays of the
    /// fields of the target table (rebuilt when the fields are redefined) and the changed state.
    /// </summary>
    public abstract class AbstractSubEditorWithUdfs : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        protected readonly IDisplayManagerInfo mInfo;
        private readonly UserDefinedFieldTargets mTarget;
        private UdfDisplayContainer mUserDefinedFieldInfo;

        /// <summary>
        /// Set on the first edit after the object was loaded; Changed is raised then.
        /// </summary>
        protected bool mIsChanged;
        #endregion

        protected AbstractSubEditorWithUdfs(IDisplayManagerInfo info, UserDefinedFieldTargets target)
        {
            mInfo = info;
            mTarget = target;
            UserDefinedFieldInfo = new UdfDisplayContainer(GetUserDefinedFields());
            mInfo.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Subscribe(OnUserDefinedFieldUpdated, ThreadOption.BackgroundThread, true);
        }

        #region User defined fields
        public UdfDisplayContainer UserDefinedFieldInfo
        {
            get { return mUserDefinedFieldInfo; }
            private set
            {
                if (mUserDefinedFieldInfo != null)
                {
                    RemovePropertyChangeHandler(mUserDefinedFieldInfo);
                    mUserDefinedFieldInfo.Dispose();
                }
                mUserDefinedFieldInfo = value;
                if (mUserDefinedFieldInfo != null)
                    AddPropertyChangeHandler(mUserDefinedFieldInfo, ChangedHandler);
                OnPropertyChanged(nameof(UserDefinedFieldInfo));
            }
        }

        private List<WcfUserDefinedField> GetUserDefinedFields()
        {
            return mInfo.UserDefinedFieldCache.GetUserDefinedFieldCache(mTarget) ?? new List<WcfUserDefinedField>();
        }

        /// <summary>
        /// Shows the field values of the object selected.
        /// </summary>
        protected void RefreshUserDefinedFieldDataForSelectedObject(object[] userDefinedFieldValues)
        {
            UserDefinedFieldInfo.Refresh(userDefinedFieldValues);
        }

        /// <summary>
        /// The field values a new object starts with.
        /// </summary>
        protected object[] GetUdfDefaultsForNewObject()
        {
            return GetUserDefinedFields().Select(udf => udf.GetDefaultValue()).ToArray();
        }

        /// <summary>
        /// The ids of the fields the values belong to, in the order of the values.
        /// </summary>
        public int[] GetUdfIndecesArray()
        {
            return GetUserDefinedFields().Select(udf => udf.ID).ToArray();
        }

        /// <summary>
        /// The fields were redefined: the displays are rebuilt and the object reloaded.
        /// </summary>
        private void OnUserDefinedFieldUpdated(int target)
        {
            UserDefinedFieldInfo = new UdfDisplayContainer(GetUserDefinedFields());
            RefreshCurrentItem();
        }

        /// <summary>
        /// Loads the object shown again.
        /// </summary>
        protected abstract void RefreshCurrentItem();
        #endregion

        #region Changes
        /// <summary>
        /// Handler of the edits of the object and its fields.
        /// </summary>
        protected void ChangedHandler()
        {
            if (!mIsChanged)
            {
                mIsChanged = true;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// The object was changed elsewhere while edited here.
        /// </summary>
        protected void OnConflictingUpdate(string reason)
        {
            Log.Write(reason);
            ConflictingUpdate?.Invoke();
        }
        #endregion

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public abstract void ChangeSelection(int id, bool[] permissions);

        public abstract void CreateNew(int homeLocationId, bool[] permissions);

        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Unsubscribe(OnUserDefinedFieldUpdated);
            UserDefinedFieldInfo = null;
        }
        #endregion
    }
}
