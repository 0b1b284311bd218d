/*
 * Shows a given list of tool displays in a standard overlay, sorted by primary grid data. The
 * constructor first reads the primary header getter from a ToolDisplayCache over a short-lived
 * connection, then builds the collection and its view on the UI thread, sets up the edit command,
 * and finally launches a StandardOverlayVM with itself as the content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Data;
using System.Windows.Input;
using Database;
using Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Tools
{
	public class ToolDisplayListVM : IStandardOverlayContent, IDisposable, IToolGridDevice, IFilteredDataGridColumns
    {
        #region Members
        protected ObservableCollectionRange<IToolDisplay> ToolsCollection;
        private CollectionViewSource mToolsCollectionViewSource;
        private Func<string> mPrimaryHeaderGetter;
        #endregion
        #region Properties
        public ICollectionView ToolsCollectionView { get; private set; }
        public string PrimaryHeader => mPrimaryHeaderGetter.Invoke();
        public bool EmphasizeLocationDisplay => false;
        public bool IsFilterVisible => false;
        public ICommand EditInstanceCommand { get; }

        private void EditInstanceCommandExecute(object a)
        {
        }

        #endregion
        #region Constructors

        public ToolDisplayListVM(List<IToolDisplay> tools, IDisplayManagerInfo info, string title)
        {
            // The connection is only needed while the cache is built; the getter is kept after the
            // connection is disposed.
            using (DbConnection cn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                cn.Open();
                mPrimaryHeaderGetter = new ToolDisplayCache(cn, info.UserDefinedFieldCache).PrimaryHeaderGetter;
            }
            // The collection, the CollectionViewSource and its view are created on the UI thread,
            // because WPF views belong to the dispatcher thread that created them.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ToolsCollection = new ObservableCollectionRange<IToolDisplay>(tools);
                mToolsCollectionViewSource = new CollectionViewSource { Source = ToolsCollection };
                ToolsCollectionView = mToolsCollectionViewSource.View;

                // "PrimaryGridData" must match a property name on the displayed items, since the
                // view sorts by that property name.
                ToolsCollectionView.SortDescriptions.Add(new SortDescription("PrimaryGridData", ListSortDirection.Ascending));
            });

            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolListVM_EditInstanceCommandExecute)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = EditInstanceCommandExecute
            };

            // The overlay is launched last, so it receives content whose view and command already
            // exist.
            new StandardOverlayVM(info, title, this).Launch();
        }

        #endregion

        /// <summary>
        /// Finishing is always allowed and cancelling is not, while both requests still return
        /// true.
        /// </summary>
        public bool CanFinish => true;
        public bool CanCancel => false;
        public bool FinishRequest()
        {
            return true;
        }

        public bool CancelRequest()
        {
            return true;
        }

        #region IDisposable 
        public void Dispose()
        {
        }
        #endregion

        public event Action UpdateInfoRequested;
    }
}
