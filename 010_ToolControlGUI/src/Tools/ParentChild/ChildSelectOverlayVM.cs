/*
 * Builds the list of tools that may fill one child slot of a parent tool and hands the chosen one
 * back through a callback. The constructor queries candidate tools for the slot's master tool and
 * drops those already used by kit slots of the same master tool. It wraps each remaining candidate
 * as a ChildDisplay that copies the slot's location and quantities. The list and its collection
 * view are then created on the UI thread, and both commands close the overlay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.WpfResources.Converters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild
{
    public class ChildSelectOverlayVM : AbstractOverlayVM
    {
        #region Constructor
        public ChildSelectOverlayVM(IDisplayManagerInfo info, ToolParentDisplay parentTool, ChildDisplay childToFill, ObservableCollectionRange<ChildDisplay> kitToolCollection, Action<ChildDisplay> callback)
            : base(info)
        {
            mCallback = callback;
            Title = GUIStrings.Select + ": " + GUIStrings.Tool;

            // IDs of tools already placed in slots for the same master tool; an empty slot
            // contributes a null entry.
            var filteredKitToolCollectionId = kitToolCollection.Where(c => c.MasterTool.Id == childToFill.MasterTool.Id).Select(c => c.ToolInfo?.ID).ToList();

            List<ChildDisplay> items;
            Database.Getters.WcfToolGetter getter;

            // Every database read, including each ChildDisplay constructor resolving a home
            // location path, must finish before this connection is disposed.
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                mToolDisplayCache = new ToolDisplayCache(conn, Info.UserDefinedFieldCache);
                var assignedToolGetter = new Tools.DisplayClasses.ToolDisplayGetter(conn, Info.UserDefinedFieldCache);
                getter = new Database.Getters.WcfToolGetter(conn);

                items = getter.FilterByChildCandidates(childToFill.MasterTool.Id, parentTool.ToolInfo)
                        .Where(item => !filteredKitToolCollectionId.Contains(item.ID))
                        .Select(item => new ChildDisplay(conn, childToFill.MasterTool, assignedToolGetter.GetByPrimaryKey(item.ID), childToFill.LocationGeneric, 0, null, ChildConditions.OK, mToolDisplayCache))
                        .ToList();

                foreach (var child in items)
                {
                    // Setting these through the properties raises change notifications, unlike the
                    // constructor arguments.
                    child.MinQuantity = childToFill.MinQuantity;
                    child.ReloadQuantity = childToFill.ReloadQuantity;
                }
            }

            // The collection and its view are created on the UI thread because WPF collection
            // views belong to the thread that creates them; the notification tells bindings that
            // the view now exists.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mKitToolCollection = new ObservableCollectionRange<ChildDisplay>(items);
                mKitToolsCollectionViewSource = new CollectionViewSource { Source = mKitToolCollection };
                KitToolsCollectionView = mKitToolsCollectionViewSource.View;
                OnPropertyChanged(nameof(KitToolsCollectionView));
            });

            SelectToolCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolChildSelectVM_Command_SelectTool)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SelectToolExecute((ChildDisplay)x)
            };

            CancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolChildSelectVM_Command_Cancel)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CancelExecute()
            };
        } 
        #endregion

        #region Public Properties & Commands
        private CollectionViewSource mKitToolsCollectionViewSource;
        public ICommand SelectToolCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Relies on mToolDisplayCache, which the constructor always sets.
        /// </summary>
        public string PrimaryHeader => mToolDisplayCache.PrimaryHeaderGetter.Invoke();
        public string Title { get; private set; }

        public ICollectionView KitToolsCollectionView { get; private set; } 
        #endregion

        #region Private/Internal Fields and Methods
        private readonly Action<ChildDisplay> mCallback;
        private ObservableCollectionRange<ChildDisplay> mKitToolCollection;

        private readonly ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// Passes the chosen candidate to the caller before closing the overlay; cancelling closes
        /// without calling back.
        /// </summary>
        private void SelectToolExecute(ChildDisplay kitTool)
        {
            mCallback(kitTool);
            OnFinished();
        }

        private void CancelExecute() => OnFinished();
        #endregion
    }
}
