using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Lists every master tool so the user can set or clear the selected verification as a tool's
    /// issue or return check. Edits stay in the loaded list until the owner collects them through
    /// GetMasterToolsForIssue or GetMasterToolsForReturn.
    /// </summary>
    public class VerificationMasterToolsAssignedVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        private int mSelectedId;

        /// <summary>
        /// Raised once per edit session, on the first toggle, because only RefreshDisplay clears
        /// IsChanged again.
        /// </summary>
        public event Action Changed;
        /// <summary>
        /// Raised instead of reloading when an outside master tool update arrives while local
        /// toggles are pending, so those toggles are not lost.
        /// </summary>
        public event Action ConflictingUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="VerificationMasterToolsAssignedVM"/> class.
        /// </summary>
        /// <param name="info"> The info. </param>
        public VerificationMasterToolsAssignedVM(IDisplayManagerInfo info) : base(info)
        {
            // The toggle commands get the clicked row as their command parameter and are enabled
            // only while CanEditInfo is true.
            ToggleIssuedSelectionCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.VerificationMasterToolAssignedVMToggleIssued
                , HandlerType.DisplayOverlay,
                true)
            {
                CanExecuteDelegate = o => ToggleSelectionCanExecute(),
                ExecuteDelegate = ToggleIssuedSelectionExecute
            };

            ToggleReturnSelectionCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.VerificationMasterToolAssignedVMToggleReturn,
                HandlerType.DisplayOverlay,
                true)
            {
                CanExecuteDelegate = o => ToggleSelectionCanExecute(),
                ExecuteDelegate = ToggleReturnSelectionExecute
            };

            FilterApplyCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.VerificationMasterToolAssignedVMFilterApply,
                HandlerType.DisplayOverlay,
                true)
            {
                CanExecuteDelegate = o => ToggleSelectionCanExecute(),
                ExecuteDelegate = o => OnFilterRefresh()
            };

            FilterRemoveCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.VerificationMasterToolAssignedVMFilterRemove,
                HandlerType.DisplayOverlay,
                true)
            {
                CanExecuteDelegate = o => ToggleSelectionCanExecute(),
                ExecuteDelegate = o => ClearDataGridColumnFilters()
            };

            // The handler runs on a background thread, and UpdateCollectionView moves the view
            // rebuild onto the UI thread.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Subscribe(OnMasterToolUpdated, ThreadOption.BackgroundThread, true);
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Unsubscribe first so that no further update reaches this instance during or after
            // disposal.
            mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Unsubscribe(OnMasterToolUpdated);

            base.Dispose();
        }

        /// <summary>
        /// Method to be called before saving the selected Master Tool as a manifest. Determines what Master Tools are in the display,
        /// so that only the selected Master Tool manifests are sent on save.
        /// Returns null if no children have been modified, so no children need save.
        /// </summary>
        /// <returns></returns>
        public int[] GetMasterToolsForIssue()
        {
            // Null means there is nothing to save. An empty array instead means no tool holds this
            // verification any more.
            if (!IsChanged)
            {
                return null;
            }

            // Returns every tool now holding the selected id, not only the toggled ones. For
            // example, with SelectedId 5 and tools 3 and 7 at IssueVerify 5, the result is [3, 7].
            return ThreadHelper
                .LaunchOnUIThreadWithExceptionsOnCallingThread(() => mToolCollection.Source as List<WcfMasterTool>)
                .Where(mt => mt.IssueVerify == mSelectedId)
                .Select(mt => mt.Id)
                .ToArray();
        }
        
        /// <summary>
        /// Method to be called before saving the selected Master Tool as a manifest. Determines what Master Tools are in the display,
        /// so that only the selected Master Tool manifests are sent on save.
        /// Returns null if no children have been modified, so no children need save.
        /// </summary>
        /// <returns></returns>
        public int[] GetMasterToolsForReturn()
        {
            if (!IsChanged)
            {
                return null;
            }

            // Same as the issue list, but matched on ReturnVerify.
            return ThreadHelper
                .LaunchOnUIThreadWithExceptionsOnCallingThread(() => mToolCollection.Source as List<WcfMasterTool>)
                .Where(mt => mt.ReturnVerify == mSelectedId)
                .Select(mt => mt.Id)
                .ToArray();
        }

        /// <summary>
        /// Called when [master tool updated].
        /// </summary>
        /// <param name="update">The update.</param>
        private void OnMasterToolUpdated((List<int>, List<int>) update)
        {
            // Reloading would reset IsChanged and drop the pending toggles, so the owner is warned
            // instead.
            if (IsChanged)
            {
                ConflictingUpdate?.Invoke();
                return;
            }

            // With no local edits, a reload is harmless and keeps the current selection.
            RefreshDisplay(mSelectedId);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is changed; otherwise, <c>false</c>.
        /// </value>
        public bool IsChanged { get; set; }

        public ICollectionView ToolCollectionView { get; private set; }

        private CollectionViewSource mToolCollection;

        /// <summary>
        /// Queries all master tools on the calling thread, then swaps in a fresh view on the UI
        /// thread.
        /// </summary>
        private void UpdateCollectionView()
        {
            List<WcfMasterTool> items;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                // get all master tools.
                var getter = new WcfMasterToolGetter(connection, mInfo.UserDefinedFieldCache, null, null);
                items = getter.GetAll();
            }

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Read before the view is replaced, because the new view starts unsorted. The
                // first load falls back to PartNumber ascending.
                var sortDescription = ToolCollectionView?.SortDescriptions.FirstOrDefault();

                mToolCollection = new CollectionViewSource { Source = items };
                ToolCollectionView = mToolCollection.View;
                ToolCollectionView.Filter = FilterPredicate;
                OnPropertyChanged(nameof(ToolCollectionView));
                if (sortDescription != null)
                {
                    ToolCollectionView.SortDescriptions.Add(sortDescription.Value);
                }
                else
                {
                    ToolCollectionView.SortDescriptions.Add(new SortDescription("PartNumber", ListSortDirection.Ascending));
                }
            });
        }

        /// <summary>
        /// Called when [filter refresh].
        /// </summary>
        protected override void OnFilterRefresh()
        {
            // The view is null until the first refresh builds it, so earlier filter changes are
            // ignored.
            var collection = ToolCollectionView;
            if (collection == null)
            {
                return;
            }

            BaseThreadHelper.RefreshOnUIThread(collection, true, null);
        }

        /// <summary>
        /// Gets the filter apply command.
        /// </summary>
        /// <value>
        /// The filter apply command.
        /// </value>
        public ICommand FilterApplyCommand { get; }

        /// <summary>
        /// Gets the filter remove command.
        /// </summary>
        /// <value>
        /// The filter remove command.
        /// </value>
        public ICommand FilterRemoveCommand { get; }


        /// <summary>
        /// Gets the ID of the sub selected.
        /// </summary>
        /// <value>
        /// The ID of the sub selected.
        /// </value>
        public int SelectedId
        {
            get => mSelectedId;

            set
            {
                mSelectedId = value;
                OnPropertyChanged(nameof(SelectedId));
            }
        }

        /// <summary>
        /// Handles a new object being created inside a list object.
        /// </summary>
        /// <param name="homeLocationId">The home location id for the new object</param>
        /// <param name="permissions">The permissions for the object</param>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // -1 stands for an object that has not been saved yet. The list is still reloaded, and
            // any pending edits are reset.
            RefreshDisplay(-1);

            AssignPermissionsToProperties(permissions);
        }
        

        /// <summary>
        /// Switching objects reloads the list and discards unsaved toggles, because RefreshDisplay
        /// clears IsChanged.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);

            AssignPermissionsToProperties(permissions);
        }

        /// <summary>
        /// Assigns the permissions to properties.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        private void AssignPermissionsToProperties(bool[] permissions)
        {
            // Null permissions deny editing. Otherwise the array needs at least 385 entries, or
            // this throws.
            CanEditInfo = permissions != null && permissions[384];
        }

        /// <summary>
        /// Refreshes the display.
        /// </summary>
        /// <param name="id">The identifier.</param>
        private void RefreshDisplay(int id)
        {
            SelectedId = id;
            // Cleared before the reload so that the new list starts with no pending edits.
            IsChanged = false;

            UpdateCollectionView();
        }


        /// <summary>
        /// Gets the toggle selection command.
        /// </summary>
        /// <value>
        /// The toggle selection command.
        /// </value>
        public ICommand ToggleIssuedSelectionCommand { get; }

        /// <summary>
        /// Gets the toggle selection command for return.
        /// </summary>
        /// <value>
        /// The toggle selection command for return.
        /// </value>
        public ICommand ToggleReturnSelectionCommand { get; }

        private bool mCanEditInfo;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="VerificationMasterToolsAssignedVM"/> can edit information.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance's can edit information; otherwise, <c>false</c>.
        /// </value>
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        /// <summary>
        /// Only the edit permission gates the toggles.
        /// </summary>
        private bool ToggleSelectionCanExecute()
        {
            return mCanEditInfo;
        }

        /// <summary>
        /// Toggles the selection execute.
        /// </summary>
        /// <param name="masterTool">The master tool.</param>
        private void ToggleIssuedSelectionExecute(object masterTool)
        {
            if (masterTool is WcfMasterTool tool)
            {
                // A tool already holding the selected id is a candidate for unassigning. Any other
                // value, including null or another verification's id, is overwritten with the
                // selected id.
                if (tool.IssueVerify == mSelectedId)
                {
                    //if this tool was select, we need to see if it has been recently selected by another user
                    using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        var getter = new WcfMasterToolGetter(connection, mInfo.UserDefinedFieldCache, null, null);
                        // Re-read so that a change saved by another user is not silently cleared.
                        // A missing row gives null, which also clears the value.
                        var dbMasterTool = getter.GetByPrimaryKey(tool.Id);

                        var dbVerificationId = dbMasterTool?.IssueVerify;
                        // Clear only if the stored id still matches. Otherwise adopt the stored
                        // id, and the click still counts as a change.
                        if (tool.IssueVerify == dbVerificationId)
                        {
                            //it is still the same value, we can deselect this one
                            tool.IssueVerify = null;
                        }
                        else
                        {
                            //another user got in here and changed it. set our value to what it is
                            //in the database
                            tool.IssueVerify = dbVerificationId;
                        }
                    }
                }
                else
                {
                    tool.IssueVerify = mSelectedId;
                }

                // Later toggles leave IsChanged true without raising Changed again.
                if (!IsChanged)
                {
                    IsChanged = true;
                    Changed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Toggles the selection execute.
        /// </summary>
        /// <param name="masterTool">The master tool.</param>
        private void ToggleReturnSelectionExecute(object masterTool)
        {
            if (masterTool is WcfMasterTool tool)
            {
                // Same re-check as the issue toggle, applied to ReturnVerify.
                if (tool.ReturnVerify == mSelectedId)
                {
                    //if this tool was select, we need to see if it has been recently selected by another user
                    using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        connection.Open();
                        var getter = new WcfMasterToolGetter(connection, mInfo.UserDefinedFieldCache, null, null);
                        var dbMasterTool = getter.GetByPrimaryKey(tool.Id);

                        var dbVerificationId = dbMasterTool?.ReturnVerify;
                        if (tool.ReturnVerify == dbVerificationId)
                        {
                            //it is still the same value, we can deselect this one
                            tool.ReturnVerify = null;
                        }
                        else
                        {
                            //another user got in here and changed it. set our value to what it is
                            //in the database
                            tool.ReturnVerify = dbVerificationId;
                        }
                    }
                }
                else
                {
                    tool.ReturnVerify = mSelectedId;
                }

                if (!IsChanged)
                {
                    IsChanged = true;
                    Changed?.Invoke();
                }
            }
        }
    }
}
