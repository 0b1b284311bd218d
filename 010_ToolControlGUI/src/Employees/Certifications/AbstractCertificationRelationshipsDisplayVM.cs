/*
 * Read-only counterpart of the certification editor: it shows the screen objects that a subclass
 * links to the selected record, sorted by DisplayName and filtered through the base class
 * predicate. ChangeSelection and CreateNew set the selected id and request an immediate throttled
 * reload. The reload opens a connection, asks RelationshipsGetter for the objects and replaces
 * Items with them. It has no commands, and Items changes only through these reloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Data;
using Common;
using Database;
using GuiShared;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Employees.Certifications
{
    public abstract class AbstractCertificationRelationshipsDisplayVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        public event Action Changed;
        public event Action ConflictingUpdate;
        public ObservableCollectionRange<IScreenObject> Items { get; private set; } = new ObservableCollectionRange<IScreenObject>();

        private int mSelectedId;

        private CollectionViewSource mRelationshipsCollection;
        private Throttler mRefreshThrottler;

        protected abstract List<IScreenObject> RelationshipsGetter(DbConnection dbConnection, int selectedId);

        protected AbstractCertificationRelationshipsDisplayVM(IDisplayManagerInfo info)
            : base(info)
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Built on the UI thread because CollectionViewSource is a WPF dispatcher object;
                // the view follows later changes to Items.
                mRelationshipsCollection = new CollectionViewSource { Source = Items };
                RelationshipsView = mRelationshipsCollection.View;
                RelationshipsView.Filter = FilterPredicate;
                // RelationshipsView has no notifying setter, so this call tells bindings about the
                // new view.
                OnPropertyChanged(nameof(RelationshipsView));

                RelationshipsView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            });

            // -1 stands for no selection; the first load asks the subclass for its results for
            // that id.
            mSelectedId = -1;
            RefreshDisplay(true);
        }

        public override void Dispose()
        {
            mRefreshThrottler?.Dispose();
            mRefreshThrottler = null;

            base.Dispose();
        }

        public ICollectionView RelationshipsView { get; private set; }

        private void RefreshDisplay(bool immediate = false)
        {
            if (mRefreshThrottler == null)
            {
                mRefreshThrottler = new Throttler(() =>
                {
                    // Read when the throttled action runs, so the most recent selection is the one
                    // loaded.
                    int selectedId = mSelectedId;

                    List<IScreenObject> relationships;
                    using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        relationships = RelationshipsGetter(dbConnection, selectedId);
                    }

                    // Each reload replaces Items as a whole with the subclass's list.
                    Items.ClearAndAddRange(relationships);
                }, 5000);
            }

            mRefreshThrottler.RequestAction(immediate);
        }

        protected override void OnFilterRefresh()
        {
            BaseThreadHelper.RefreshOnUIThread(RelationshipsView);
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedId = id;
            RefreshDisplay(true);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // Moving to a new record resets the selection to -1 and reloads.
            mSelectedId = -1;
            RefreshDisplay(true);
        }
    }
}
