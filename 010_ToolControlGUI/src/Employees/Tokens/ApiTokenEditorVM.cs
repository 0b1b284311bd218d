/*
 * Shows employee API tokens in a sortable list and lets the user view, add, refresh and delete
 * them through overlay dialogs. Adding goes from the employee selector to the valid-date picker,
 * then sends a token update to the service. Refreshing starts at the date picker for the selected
 * token's employee. Deleting asks for confirmation, marks the token deleted and sends the same
 * update call. When each add, refresh or delete flow ends, the token list is fetched again and the
 * view rebuilt, while the base class's generic editor operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlGUI.Employees.Groups;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.ComponentModel;
using System.Windows.Data;
// ReSharper disable InconsistentNaming

namespace ToolControlGUI.Employees.Tokens
{
    public class ApiTokenEditorVM : AbstractMainEditorVM
    {
        private bool mCanEditInfo;
        private CollectionViewSource mTokensCollection;

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged("CanEditInfo");
            }
        }

        public ApiTokenEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            // The permission check runs only once, in the constructor; nothing in this class
            // recomputes CanEditInfo afterwards.
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                var tempDbGetter = new ProfileDb(dbConnection, false);
                // Reads the entry at index 512 of the current employee's combined permissions at
                // the root location.
                CanEditInfo =
                    tempDbGetter.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[512];
            }

            // Loads the token list once at construction. After that, the list reloads only at the
            // end of the add, refresh and delete flows.
            UpdateCollectionView();
            ViewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmpTokenEditorVm_View,
                HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = (obj) => ViewCommandExecute((WcfEmployeeToken)obj),
                CanExecuteDelegate = (obj) => true
            };
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmpTokenEditorVm_Add,
                HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = (obj) => AddCommandExecute(),
                CanExecuteDelegate = (obj) => true
            };
            RefreshCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmpTokenEditorVm_Refresh,
                HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = (obj) => RefreshCommandExecute((WcfEmployeeToken)obj),
                CanExecuteDelegate = (obj) => true
            };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmpTokenEditorVM_Delete,
                HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = (obj) => DeleteCommandExecute((WcfEmployeeToken)obj),
                CanExecuteDelegate = (obj) => true
            };
        }

        /// <summary>
        /// Tokens are managed only through this class's own commands, so the base class's create,
        /// update, delete/restore and selection hooks are not supported here.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public ICollectionView TokensView { get; private set; }


        private void UpdateCollectionView()
        {
            List<WcfEmployeeToken> items;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                var dbSyncer = new DbSyncer(Info);
                // The token list comes from DbSyncer.SyncEmployeeTokens, which is built from Info.
                items = dbSyncer.SyncEmployeeTokens();
            }

            // The collection view and its sort are rebuilt through ThreadHelper's UI-thread
            // launch, and exceptions are reported on the calling thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    ///first get the sort if it exists
                    var previousSort = TokensView?.SortDescriptions.FirstOrDefault();

                    // Only the first sort description of the old view is carried over. On the
                    // first load TokensView is null, so the default EmployeeName ascending sort is
                    // applied below.
                    mTokensCollection = new CollectionViewSource
                    {
                        // ReSharper disable once PossibleMultipleEnumeration
                        Source = items
                    };

                    // ReSharper disable once PossibleMultipleEnumeration
                    TokensView = mTokensCollection.View;
                    // A new view object replaces the old one, so bindings must be notified that
                    // TokensView has changed.
                    OnPropertyChanged("TokensView");

                    /// now go the previous sort
                    if (previousSort.HasValue)
                    {
                        TokensView.SortDescriptions.Add(previousSort.Value);
                    }
                    else
                    {
                        TokensView.SortDescriptions.Add(new SortDescription("EmployeeName", ListSortDirection.Ascending));
                    }
                }
            );
        }

        public ICommand ViewCommand { get; set; }

        private void ViewCommandExecute(WcfEmployeeToken token)
        {
            Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.EmpTokenEditorVm_View,
                () =>
                {
                    var empToken = Info.ServiceInterface.GetEmployeeToken(token);
                    new MessageOverlayVM(empToken, Info).Launch();
                });
        }

        public ICommand AddCommand { get; set; }

        private void AddCommandExecute()
        {
            new EmployeeSelectorOverlayVM(Info, 
                Info.ErrorHandlerFactory.Get<IScreenObject>((x) =>
                { OnEmployeePicked(x?.Id);},ConditionLocations.EmpTokenEditorVM_EmpPicked))
                .Launch();
        }
        
        public ICommand RefreshCommand { get; set; }

        private void RefreshCommandExecute(WcfEmployeeToken token)
        {
            // Refresh issues a new token for the selected token's employee by going straight to
            // the date picker. With no token selected, the id is null and nothing opens.
            OnEmployeePicked(token?.EmployeeId);
        }

        private void OnEmployeePicked( int? id)
        {
            Log.Write($"User picked emp Id {id}");

            // A null id, for example from a cancelled employee selection, ends the flow without
            // opening a date picker.
            if (id != null)
            {
                new TokenValidDatePickerVM(Info, Info.ErrorHandlerFactory.Get<DateTime?, DateTime?>(
                    (validFrom, validTo) =>
                    {
                        OnValidDatesPicked(id.Value, validFrom, validTo);
                    }, ConditionLocations.EmpTokenEditorVM_DatePick)).Launch();
            }
        }

        private void OnValidDatesPicked(int id, DateTime? validFrom, DateTime? validTo)
        {
            Log.Write($"User picked {validFrom?.ToUniversalTime()} to {validTo?.ToUniversalTime()} (UTC)");
            // Both dates must be chosen. If either is null, no token is sent, but the list is
            // still reloaded below.
            if (validFrom != null && validTo != null)
            {
                Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.EmpTokenEditorVM_DatePick,
                            () =>
                            {
                                // The dates are sent as epoch values: the current UTC time first,
                                // then the chosen validFrom and validTo.
                                var token = new WcfEmployeeToken(id, DateTime.UtcNow.ToEpoch(), validFrom.Value.ToEpoch(), validTo.Value.ToEpoch());
                                Info.ServiceInterface.EmployeeTokenUpdate(token);
                            });
            }
            UpdateCollectionView();
        }

        public ICommand DeleteCommand
        {
            get;
            set;
        }

        private void DeleteCommandExecute(WcfEmployeeToken token)
        {
            // Deletion waits for a confirmation dialog, and the user's answer is passed to
            // DeleteIfTrue.
            new DialogOverlayVM(GUIStrings.AreYouSureDeleteSelectedItem,
                Info,
                Info.ErrorHandlerFactory.Get<bool>(
                    (x) => DeleteIfTrue(x, token), ConditionLocations.EmpTokenEditorVM_DeletePickedItem))
                .Launch();
        }

        private void DeleteIfTrue(bool delete, WcfEmployeeToken token)
        {
            if (delete)
            {
                Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.EmpTokenEditorVM_Delete,
                    () =>
                    {
                        // The token is marked deleted locally, then sent through the same
                        // EmployeeTokenUpdate call that is used to add tokens.
                        token.Delete();
                        Info.ServiceInterface.EmployeeTokenUpdate(token);
                    });
            }

            // The list reloads whether or not the user confirmed the delete.
            UpdateCollectionView();
        }
        public bool Expired { get; }
    }
}
