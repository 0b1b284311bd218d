/*
 * Edits the list of user-defined fields for one target table and holds every change locally until
 * GetUpdate saves it. Rows are loaded from the database by a reusable throttled refresh that
 * replaces the whole collection. Add and Edit open the name editor, whose callback marks the table
 * changed and adds new rows, while Delete only flags a row. GetUpdate gathers the new, changed and
 * flagged rows, asks for confirmation when any of them is a deletion, and runs the updates. An
 * update event from elsewhere reloads the list, after warning the user when local edits would be
 * lost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.EventLog;
using Common.EventAggregator.Events;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfTableEditorVM : AbstractMainEditorVM
    {
        public string Title { get; }

        /// <summary>
        /// Supplied by the owner, so that an outside update can tell whether the surrounding editor
        /// also has unsaved changes.
        /// </summary>
        private Func<bool> mParentIsChangedGetter;
        private readonly UserDefinedFieldTargets mTargetTable;

        public UdfTableEditorVM(UserDefinedFieldTargets targetTable, IDisplayManagerInfo info, Func<bool> parentIsChangedGetter)
            : base(info, 0, true)
        {
            mTargetTable = targetTable;
            mParentIsChangedGetter = parentIsChangedGetter;

            Title = GUIStrings.UserDefinedFields + ": " + targetTable.GetUserFacingObjectTypeName();

            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // Edit rights are read once, for the current employee at the root location; the
                // get-only property never changes afterwards, and all three commands use it.
                CanEditInfo = new ProfileDb(conn, false)
                              .GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id,
                                  EventLog.ROOT_LOCATION_ID)[(int)Permissions.ToolSettings_UserDefinedFields];
            }

            // The collection and its sorted default view are made on the UI thread, because WPF
            // views belong to the thread that created them. Rows appear ordered by Name.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                CollectionItems = new ObservableCollectionRange<UserDefinedFieldEditDisplay>();
                UdfView = CollectionViewSource.GetDefaultView(CollectionItems);
                UdfView.SortDescriptions.Add(new SortDescription(nameof(UserDefinedFieldEditDisplay.Name), ListSortDirection.Ascending));
            });

            // Requests an immediate load. The collection made just above must already exist for
            // the refresh to fill it.
            RefreshDisplay(immediate: true);

            AddCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.UdfTableEditorVM_AddCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => CommandCanExecute(),
                ExecuteDelegate = (x) => AddCommandExecute()
            };

            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UdfTableEditorVM_EditCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => CommandCanExecute(),
                ExecuteDelegate = (x) => EditCommandExecute((UserDefinedFieldEditDisplay)x)
            };

            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UdfTableEditorVM_DeleteCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => CommandCanExecute(),
                ExecuteDelegate = (x) => DeleteCommandExecute((UserDefinedFieldEditDisplay)x)
            };

            // Updates from elsewhere arrive on a background thread; Dispose removes this
            // subscription.
            Info.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Subscribe(OnUserDefinedFieldUpdated, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Unsubscribe(OnUserDefinedFieldUpdated);
            // The throttler is disposed and then cleared, so a later RefreshDisplay would build a
            // new one.
            mRefreshThrottler?.Dispose();
            mRefreshThrottler = null;
            base.Dispose();
        }

        private void OnUserDefinedFieldUpdated(int updatedId)
        {
            // Both paths reload from the database. When this editor or its parent holds unsaved
            // edits, the user is first told that those edits will be lost.
            if (!mParentIsChangedGetter.Invoke() && !IsChanged)
            {
                ClearChanges();
            }
            else
            {
                new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                ClearChanges();
            }
        }

        public override void ClearChanges()
        {
            IsChanged = false;
            // The reload replaces every row, so unsaved new rows and delete flags are discarded as
            // well.
            RefreshDisplay(true);
        }

        private void DeleteCommandExecute(UserDefinedFieldEditDisplay x)
        {
            // The row stays in the list; GetUpdate later turns this flag into a delete request.
            x.IsDeleting = true;
            IsChanged = true;
        }

        /// <summary>
        /// The row itself goes to the editor, which changes its Item in place. The current rows'
        /// items go along so the validator can compare against them.
        /// </summary>
        private void EditCommandExecute(UserDefinedFieldEditDisplay x)
        {
            // Launch the edit dialog
            new UdfNameEditorVM(Info,
                x,
                mTargetTable.GetUserFacingObjectTypeName(),
                OnEditCompletedCallback,
                CollectionItems.Select(ci => ci.Item).ToList()).Launch();
        }

        private void AddCommandExecute()
        {
            // New rows get negative IDs below every existing one, which keeps them distinct from
            // the other rows. For example, with IDs 3 and 7 the minimum is 3 and the new row gets
            // -1. With -2, -1 and 5 it gets -3. An empty list gives 0 and so -1.
            int minId = CollectionItems.Count > 0 ? CollectionItems.Min(ci => ci.ID) : 0;
            new UdfNameEditorVM(Info,
                new UserDefinedFieldEditDisplay(mTargetTable, minId < 0 ? minId - 1 : -1),
                mTargetTable.GetUserFacingObjectTypeName(),
                OnEditCompletedCallback,
                CollectionItems.Select(ci => ci.Item).ToList()).Launch();
        }

        /// <summary>
        /// The name editor calls this with the finished row, or with null after a cancel, which
        /// leaves everything as it was. A new row joins the collection only at this point, while an
        /// existing row, already edited in place, is flagged as changed.
        /// </summary>
        private void OnEditCompletedCallback(UserDefinedFieldEditDisplay item)
        {
            if (item != null)
            {
                IsChanged = true;
                if (item.IsNew)
                {
                    CollectionItems.Add(item);
                }
                else
                {
                    item.IsChanged = true;
                }
            }
        }

        private bool CommandCanExecute()
        {
            return CanEditInfo;
        }

        public ICommand EditCommand { get; }

        public ICommand DeleteCommand { get; }

        public ICommand AddCommand { get; }

        public bool CanEditInfo { get; }

        public ObservableCollectionRange<UserDefinedFieldEditDisplay> CollectionItems { get; private set; }

        public ICollectionView UdfView { get; private set; }

        private Throttler mRefreshThrottler;

        private void RefreshDisplay(bool immediate = false)
        {
            if (mRefreshThrottler == null)
            {
                // The throttler is built on first use and then reused; each call only passes the
                // immediate flag on to RequestAction.
                mRefreshThrottler = new Throttler(() =>
                {
                    List<WcfUserDefinedField> udfs;
                    using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                    {
                        conn.Open();
                        // Only the fields for this editor's target table are loaded.
                        udfs = new WcfUserDefinedFieldGetter(conn)
                            .FilterByTargetTable(mTargetTable);
                    }

                    var dataTypeConverter = TypeDescriptor.GetConverter(typeof(UserDefinedFieldDataTypes));
                    // create the filtered item set now
                    CollectionItems.ClearAndAddRange(udfs.Select((i) =>
                    {
                        // Loaded rows start out neither new nor changed, and their type is shown
                        // as a localized string.
                        return new UserDefinedFieldEditDisplay(i, dataTypeConverter);
                    }).ToList());
                }, 5000);
            }

            mRefreshThrottler.RequestAction(immediate);
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var updates = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Pending rows are read on the UI thread, where the collection lives. GetUpdate
                // copies each row's delete flag onto its Item.
                return CollectionItems.Where((i) => i.IsNew || i.IsChanged || i.IsDeleting)
                    .Select((i) => i.GetUpdate()).ToList();
            });

            // Any pending deletion needs the user's confirmation. If the user declines, the save
            // and the callback are both skipped, so nothing is written.
            if (updates.Any((u) => u.Delete))
            {
                var answer = GUIStrings.Warning.ToUpperInvariant() + "\n" +
                    GUIStrings.UserDefinedFieldDeleteWarning1 + "\n" +
                    GUIStrings.UserDefinedFieldDeleteWarning2 + "\n" +
                    GUIStrings.CannotBeUndone + "\n" +
                    GUIStrings.ContinueAnywayPrompt;
                var acceptText = GUIStrings.Continue;
                var denyText = GUIStrings.Cancel;
                new DialogOverlayVM(answer, Info, (x) =>
                {
                    if (x)
                    {
                        doUpdate();
                    }
                },
                yesText: acceptText,
                noText: denyText,
                messageFontSize: 28).Launch();
            }
            else
            {
                doUpdate();
            }

            void doUpdate()
            {
                // IsChanged is cleared before saving and set again if the save throws, so a failed
                // save still counts as unsaved. The callback runs only after a successful save.
                IsChanged = false;
                try
                {
                    new UserDefinedFieldGuiUpdates(updates).Execute(Info);
                }
                catch (Exception)
                {
                    IsChanged = true;
                    throw;
                }
                callback.Invoke(null);
            }
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }
    }
}
