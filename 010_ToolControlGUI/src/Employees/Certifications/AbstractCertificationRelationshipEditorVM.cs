/*
 * Edits the set of certifications linked to one selected record, and leaves the link query, the
 * required permission and the error locations to subclasses. On construction it reads the current
 * employee's permissions, builds a sorted and filtered view over Items, loads the links for no
 * selection, and creates the commands. ChangeSelection and CreateNew set the selected id and
 * request a throttled reload. The reload replaces Items from the database and clears the changed
 * flag. Add and Remove change Items only in memory, mark removals with Delete rather than dropping
 * them, and raise Changed; GetUpdate then gives the ids to keep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;
using GuiShared.ViewModels;

namespace ToolControlGUI.Employees.Certifications
{
    [SuppressMessage("ReSharper", "UnusedVariable")]
    public abstract class AbstractCertificationRelationshipEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        public event Action Changed;
        public event Action ConflictingUpdate;
        public ObservableCollectionRange<WcfCertification> Items { get; private set; } =
            new ObservableCollectionRange<WcfCertification>();

        private bool mCanUserEdit;
        private bool mIsChanged;
        /// <summary>
        /// Id of the record whose certifications are shown; -1 means no record is selected, and
        /// while it is -1 adding is disabled.
        /// </summary>
        private int mSelectedId;

        private CollectionViewSource mCertificationsCollection;
        /// <summary>
        /// Created by the first RefreshDisplay call and then reused, so every reload request goes
        /// through this one throttler.
        /// </summary>
        private Throttler mRefreshThrottler;

        protected abstract Permissions RequiredPermission { get; }
        protected abstract ConditionLocations AddCertificationCommandLocation { get; }
        protected abstract ConditionLocations EditCertificationCommandLocation { get; }
        protected abstract ConditionLocations RemoveCertificationCommandLocation { get; }
        protected abstract ConditionLocations DeleteCertificationLocation { get; }
        protected abstract ConditionLocations RestoreCertificationCommandLocation { get; }

        /// <summary>
        /// Returns the link rows for the selected id; the reload reads each row's Id2 as a
        /// certification primary key.
        /// </summary>
        protected abstract List<WcfIdRelation> RelationshipsGetter(DbConnection dbConnection, int selectedId);

        protected AbstractCertificationRelationshipEditorVM(IDisplayManagerInfo info)
            : base(info)
        {
            // Runs before the commands are built, so mCanUserEdit is already set when their
            // CanExecute is first checked.
            LoadPermissions();
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // CollectionViewSource is a WPF dispatcher object, so the view is built on the UI
                // thread; it wraps Items, so later changes to Items appear through the view.
                mCertificationsCollection = new CollectionViewSource {Source = Items};
                CertificationsView = mCertificationsCollection.View;
                CertificationsView.Filter = FilterPredicate;
                // CertificationsView has no notifying setter, so bindings learn about the new view
                // only through this call.
                OnPropertyChanged(nameof(CertificationsView));

                CertificationsView.SortDescriptions.Add(new SortDescription("DisplayName",
                    ListSortDirection.Ascending));
            });

            // Starts with no selection, so the first load asks the subclass for the links of id
            // -1.
            mSelectedId = -1;
            RefreshDisplay(true);

            AddCertificationCommand = AddCertificationCommandCreate();
            EditCertificationCommand = EditCertificationCommandCreate();
            RemoveCertificationCommand = RemoveCertificationCommandCreate();
            RestoreCertificationCommand = RestoreCertificationCommandCreate();
        }

        public override void Dispose()
        {
            mRefreshThrottler?.Dispose();
            // With the field nulled, a later RefreshDisplay would build a new throttler instead of
            // using the disposed one.
            mRefreshThrottler = null;

            base.Dispose();
        }

        private void LoadPermissions()
        {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                ProfileDb updater = new ProfileDb(dbConnection, false);
                bool[] permissions = updater.GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, 1);
                // A null permission array leaves editing off; otherwise the flag at the subclass's
                // RequiredPermission index decides it.
                mCanUserEdit = permissions?[(int) RequiredPermission] == true;
            }
        }

        public ICommand AddCertificationCommand { get; }

        private ICommand AddCertificationCommandCreate()
        {
            // Adding needs both a selected record and edit permission; while mSelectedId is -1 the
            // command stays disabled.
            AdvancedCommand command = new AdvancedCommand(mInfo.ErrorHandlerFactory, AddCertificationCommandLocation,
                HandlerType.DisplayOverlay) {  CanExecuteDelegate = x => mSelectedId != -1 && mCanUserEdit,
                ExecuteDelegate = x =>
                {
                    ScreenManagerOverlayVM newItemSelect = new ScreenManagerOverlayVM(
                        LocalizedText.GUIStrings.NewItemTypeSelectPrompt,
                        new CertificationsManager(mInfo), null, selection =>
                        {
                            // A null selection means the overlay closed without a pick, and it is
                            // only logged.
                            if (selection != null)
                            {
                                Log.Write("User input : " + selection.DisplayName);
                                WcfCertification certification = Items.FirstOrDefault(item => item.Id == selection.Id);
                                // If the certification is not yet linked, it is appended and the
                                // editor is marked changed. If it is linked but marked for
                                // removal, the mark is cleared instead of adding a duplicate. If
                                // it is linked and kept, nothing happens.
                                if (certification == null)
                                {
                                    Items.Add(selection as WcfCertification);
                                    IsChanged = true;
                                }
                                else if (certification.Delete)
                                {
                                    certification.Delete = false;
                                }
                            }
                            else
                            {
                                Log.Write("Selection was null");
                            }
                        }, mInfo);
                    newItemSelect.Launch();
                }
            };
            return command;
        }

        public ICommand EditCertificationCommand { get; }

        private ICommand EditCertificationCommandCreate()
        {
            AdvancedCommand command = new AdvancedCommand(mInfo.ErrorHandlerFactory, EditCertificationCommandLocation,
                HandlerType.DisplayOverlay) {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    WcfCertification certification = (WcfCertification)x;
                }
            };
            return command;
        }

        public ICommand RemoveCertificationCommand { get; }

        private ICommand RemoveCertificationCommandCreate()
        {
            // With a null parameter, ?.Delete gives null, and null == false is false, so the
            // command is disabled when nothing is selected; an item already marked for removal
            // also disables it.
            AdvancedCommand command = new AdvancedCommand(mInfo.ErrorHandlerFactory, RemoveCertificationCommandLocation,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ((WcfCertification) x)?.Delete == false && mCanUserEdit,
                ExecuteDelegate = x =>
                {
                    WcfCertification certification = (WcfCertification) x;

                    // Removal first asks for confirmation; the answer handler is wrapped by the
                    // error handler factory under DeleteCertificationLocation.
                    DialogOverlayVM dialog = new DialogOverlayVM(LocalizedText.GUIStrings.AreYouSureDeleteSelectedItem,
                        mInfo, mInfo.ErrorHandlerFactory.Get<bool>(ans =>
                        {
                            Log.Write($"Input: answer {ans}");
                            if (ans)
                            {
                                // This is a mark, not a removal from Items, so the row stays
                                // visible and can be restored; GetUpdate leaves it out.
                                certification.Delete = true;
                                IsChanged = true;
                            }
                        }, DeleteCertificationLocation, HandlerType.DisplayOverlay), 0, false, 28.0);
                    dialog.Launch();
                }
            };
            return command;
        }

        public ICommand RestoreCertificationCommand { get; }

        private ICommand RestoreCertificationCommandCreate()
        {
            // Enabled only for items marked for removal, the reverse of
            // RemoveCertificationCommand's test.
            AdvancedCommand command = new AdvancedCommand(mInfo.ErrorHandlerFactory,
                RestoreCertificationCommandLocation, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ((WcfCertification) x)?.Delete == true && mCanUserEdit,
                ExecuteDelegate = x =>
                {
                    WcfCertification certification = (WcfCertification) x;
                    // Clearing the mark puts this id back into what GetUpdate returns.
                    certification.Delete = false;
                }
            };
            return command;
        }

        /// <summary>
        /// Changed is raised only when the flag goes from false to true. Setting true twice fires
        /// once, and setting false, as a reload does, fires nothing but lets the next edit fire
        /// again.
        /// </summary>
        private bool IsChanged
        {
            get { return mIsChanged; }
            set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    if (mIsChanged)
                    {
                        Changed?.Invoke();
                    }
                }
            }
        }

        public IEnumerable<int> GetUpdate()
        {
            // Null means there is nothing to save. Otherwise the result is a deferred query over
            // Items, so it reflects Items at the time it is enumerated; for items 3, 5 and 7 with
            // 5 marked Delete, it yields 3 and 7.
            return IsChanged
                ? Items.Where(item => !item.Delete).Select(item => item.Id)
                : null;
        }

        public ICollectionView CertificationsView { get; private set; }

        private void RefreshDisplay(bool immediate = false)
        {
            if (mRefreshThrottler == null)
            {
                mRefreshThrottler = new Throttler(() =>
                {
                    // The selected id is read when the throttled action runs, not when it was
                    // requested, so the latest selection is the one loaded.
                    int selectedId = mSelectedId;

                    List<WcfCertification> certifications;
                    using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        WcfCertificationGetter certGetter = new WcfCertificationGetter(dbConnection);
                        // Each link's Id2 is looked up separately as a certification by primary
                        // key.
                        certifications = RelationshipsGetter(dbConnection, selectedId)
                            .Select(mt_c => certGetter.GetByPrimaryKey(mt_c.Id2))
                            .ToList();
                    }

                    // Replacing Items drops any unsaved additions and removal marks, so the
                    // changed flag is reset to match.
                    Items.ClearAndAddRange(certifications);
                    IsChanged = false;
                }, 5000);
            }

            // The flag is passed to the throttler; the constructor, ChangeSelection and CreateNew
            // all ask for an immediate run.
            mRefreshThrottler.RequestAction(immediate);
        }

        protected override void OnFilterRefresh()
        {
            // Called by the base class; refreshes the view on the UI thread so that
            // FilterPredicate is applied again.
            BaseThreadHelper.RefreshOnUIThread(CertificationsView);
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // Edit rights stay as LoadPermissions read them at construction.
            mSelectedId = id;
            RefreshDisplay(true);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // A new record has no links yet, so the selection goes back to -1, which also disables
            // adding.
            mSelectedId = -1;
            RefreshDisplay(true);
        }
    }
}
