using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Common;
using Database;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    /// <summary>
    /// Child editor listing the kit relations of the selected master tool: its kit tools (parent
    /// editor) or the kits it is in (child editor). Kit tools are added, edited and removed here
    /// when the kit may be modified.
    /// </summary>
    public abstract class AbstractParentChildEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        protected readonly IDisplayManagerInfo mInfo;
        private readonly bool mIsParent;
        protected readonly ObservableCollection<MasterKitToolDisplay> mItems = new ObservableCollection<MasterKitToolDisplay>();
        protected int mSelectedId = -1;
        protected bool mRecordChildEvents;
        protected bool mStatusOnTemplateMismatch;
        private MasterKitToolDisplay mSelectedItem;
        private bool mIsChanged;
        private bool mShow;
        private bool mCanEdit;
        #endregion

        protected AbstractParentChildEditorVM(IDisplayManagerInfo info, bool isParent)
        {
            mInfo = info;
            mIsParent = isParent;
            Items = new ReadOnlyObservableCollection<MasterKitToolDisplay>(mItems);

            AddKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractParentChildEditorVM_AddKitToolCommand)
            {
                CanExecuteDelegate = x => CanModifyKit() && mCanEdit && mSelectedId >= 0,
                ExecuteDelegate = x => new ScreenManagerOverlayVM(GUIStrings.Select + ": " + GUIStrings.MasterTool, new MasterToolsManager(mInfo, false),
                    null, OnMasterToolPicked, mInfo).Launch()
            };
            EditKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractParentChildEditorVM_EditKitToolCommand)
            {
                CanExecuteDelegate = x => CanModifyKit() && mCanEdit && SelectedItem != null,
                ExecuteDelegate = x => new KitTemplateToolOverlayVM(mInfo, SelectedItem, CommitTemplateToolEdits).Launch()
            };
            RemoveKitToolCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractParentChildEditorVM_RemoveKitToolCommand)
            {
                CanExecuteDelegate = x => CanModifyKit() && mCanEdit && SelectedItem != null,
                ExecuteDelegate = x =>
                {
                    mItems.Remove(SelectedItem);
                    SelectedItem = null;
                    IsChanged = true;
                }
            };
        }

        #region Derived editors
        /// <summary>
        /// Whether the list is shown for the master tool with the given id.
        /// </summary>
        protected abstract bool GetShow(DbConnection dbConnection, int id);

        protected abstract System.Collections.Generic.IEnumerable<MasterKitToolDisplay> GetMasterKitToolDisplay(DbConnection dbConnection, int id);

        protected virtual bool CanModifyKit()
        {
            return true;
        }

        /// <summary>
        /// Takes a kit tool added or edited in the kit tool overlay into the list.
        /// </summary>
        protected virtual void CommitTemplateToolEdits(MasterKitToolDisplay kitTemplateToolDisplay)
        {
        }

        /// <summary>
        /// Loads what the derived editor shows besides the list.
        /// </summary>
        protected virtual void RefreshDisplaySpecialHandling(DbConnection dbConnection)
        {
        }
        #endregion

        #region Properties
        public ReadOnlyObservableCollection<MasterKitToolDisplay> Items { get; }

        public MasterKitToolDisplay SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                mSelectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool Show
        {
            get { return mShow; }
            private set
            {
                mShow = value;
                OnPropertyChanged(nameof(Show));
            }
        }

        public bool IsChanged
        {
            get { return mIsChanged; }
            protected set
            {
                bool wasChanged = mIsChanged;
                mIsChanged = value;
                OnPropertyChanged(nameof(IsChanged));
                if (value && !wasChanged)
                    Changed?.Invoke();
            }
        }

        public bool RecordChildEvents
        {
            get { return mRecordChildEvents; }
            set
            {
                mRecordChildEvents = value;
                OnPropertyChanged(nameof(RecordChildEvents));
                IsChanged = true;
            }
        }

        public bool StatusOnTemplateMismatch
        {
            get { return mStatusOnTemplateMismatch; }
            set
            {
                mStatusOnTemplateMismatch = value;
                OnPropertyChanged(nameof(StatusOnTemplateMismatch));
                IsChanged = true;
            }
        }

        public ICommand AddKitToolCommand { get; }
        public ICommand EditKitToolCommand { get; }
        public ICommand RemoveKitToolCommand { get; }
        #endregion

        /// <summary>
        /// A master tool was picked to be added to the kit: its quantities are asked for next.
        /// </summary>
        private void OnMasterToolPicked(IScreenObject selection)
        {
            if (!(selection is WcfMasterTool masterTool))
                return;
            var display = new MasterKitToolDisplay(mSelectedId, masterTool.Id, masterTool, null, mInfo.DbConnectionString);
            new KitTemplateToolOverlayVM(mInfo, display, CommitTemplateToolEdits).Launch();
        }

        private void Refresh()
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                bool show = mSelectedId >= 0 && GetShow(dbConnection, mSelectedId);
                var items = show ? GetMasterKitToolDisplay(dbConnection, mSelectedId).ToList() : new System.Collections.Generic.List<MasterKitToolDisplay>();
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    mItems.Clear();
                    items.ForEach(mItems.Add);
                });
                SelectedItem = null;
                Show = show;
                if (show && mIsParent)
                    RefreshDisplaySpecialHandling(dbConnection);
            }
            mIsChanged = false;
            OnPropertyChanged(nameof(IsChanged));
        }

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedId = id;
            mCanEdit = permissions == null || permissions[(int)Permissions.MasterToolsEdit];
            Refresh();
        }

        /// <summary>
        /// A new master tool has no kit relations until it is saved.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            mSelectedId = -1;
            mCanEdit = false;
            Refresh();
        }

        public virtual void Dispose()
        {
        }
        #endregion
    }
}
