/*
 * A view model for an overlay that lets the user pick one location from a tree. Every constructor
 * ends in the primary one. It opens a database connection and loads a flat list of locations
 * through a supplied tree function. It then sets each location's enabled flag through a supplied
 * check and hands the list, with the initial selection, to the tree builder. Changing the
 * selection recomputes its validity, which gates the select command. Both commands finish the
 * overlay and then pass a result to the callback: the chosen location on select, or null on
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Database;
using Database.Update;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;

namespace ToolControlGUI.Locations {
    public class LocationTreePickerOverlayVM : AbstractOverlayVM {
        public string UserPrompt { get; }

        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }

        public LocationTreeNode SelectedNode {
            get => mSelectedNode;
            set {
                if (mSelectedNode != value) {
                    mSelectedNode = value;
                    OnPropertyChanged(nameof(SelectedNode));

                    // Validity is recomputed only when the selection really changes. A null node
                    // counts as invalid.
                    SelectedNodeIsValid = IsNodeValid(mSelectedNode);
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can apply another rule. The default reads the Enabled flag that
        /// the primary constructor set on each location.
        /// </summary>
        protected virtual bool IsNodeValid(LocationTreeNode node) => node?.Location.Enabled ?? false;

        public bool SelectedNodeIsValid {
            get => mSelectedNodeIsValid;
            set {
                if (mSelectedNodeIsValid != value) {
                    mSelectedNodeIsValid = value;
                    OnPropertyChanged(nameof(SelectedNodeIsValid));
                }
            }
        }

        public ICommand SelectCommand { get; }

        public ICommand CancelCommand { get; }

        private readonly Action<LocationTreeDisplay> mCallback;
        private LocationTreeNode mSelectedNode;
        private bool mSelectedNodeIsValid;


        /// <summary>
        /// The using block disposes the connection once the flags are set, so getTree and
        /// getNodeEnable run only here and no database context is kept by the view model.
        /// </summary>
        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> getTree,
            Func<LocationTreeDb, int, bool> getNodeEnable,
            string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) : base(info) {
            List<LocationTreeDisplay> tree;
            using(var context = DalFactory.GetDbConnection(info.DbConnectionString)) {
                context.Open();
                var db = new LocationTreeDb(context);
                tree = getTree(db);

                // Every location in the list has its Enabled flag overwritten by the check, so any
                // flag already on a supplied list is replaced.
                foreach(var loc in tree) {
                    loc.Enabled = getNodeEnable(db, loc.Id);
                }
            }

            // Select can run only while the current selection is valid. Cancel can always run, and
            // its command is built with writeToLog set.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.Location_Picker_SELECT_FAILURE) { CanExecuteDelegate = (x) => SelectedNodeIsValid, ExecuteDelegate = (x) => SelectExecute() };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.Location_Picker_CANCEL_FAILURE, writeToLog: true) { CanExecuteDelegate = (x) => true, ExecuteDelegate = (x) => CancelExecute() };

            UserPrompt = userPrompt;

            this.TreeView = TreeBuilder.BuildEnabledNodeTree(tree, initialSelectedId);

            mCallback = callback;
        }

        /// <summary>
        /// Wraps the single permission in a one-item list so the list constructor does the check.
        /// </summary>
        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> getTree, Permissions task,
            string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback)
                :this(info, getTree, new List<Permissions> { task }, userPrompt, initialSelectedId, callback)
        {}

        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> getTree, List<Permissions> tasks,
            string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) 
            : this( info, 
                    getTree, 
                    (LocationTreeDb db, int nodeId) => tasks.All((task) => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, task)), 
                    userPrompt, 
                    initialSelectedId, 
                    callback ) 
        { }

        public LocationTreePickerOverlayVM(IDisplayManagerInfo info,  Permissions task, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback) 
            : this(info, 
                    db => db.GetOrgLocationTreeForGeneralHomeLocation(), 
                    task, 
                    userPrompt, 
                    initialSelectedId, 
                    callback)
        { }

        /// <summary>
        /// The custom list is returned unchanged by the tree function, so its Enabled flags are
        /// then overwritten by the permission check.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, List<LocationTreeDisplay> customTree, 
            int? initialSelectedId, Action<LocationTreeDisplay> callback)
            :this(info, 
                    db => customTree, 
                    task, 
                    userPrompt, 
                    initialSelectedId, 
                    callback)
        { }

        protected LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, int? initialSelectedId, 
            Action<LocationTreeDisplay> callback, Func<LocationTypes, bool> locationTypeCondition)
                :this(info,
                        db => db.GetOrgLocationTreeForLocationTypeCondition(locationTypeCondition),
                        task,
                        userPrompt,
                        initialSelectedId,
                        callback)
        {}

        /// <summary>
        /// The tree comes from GetOrgLocationTreeExcludeTargetBranch, given locationId and
        /// includeToolCribAndSubLocs as they stand. Nodes are then enabled by the single-task
        /// permission check.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, string userPrompt, int? initialSelectedId, int locationId, 
            Action<LocationTreeDisplay> callback, bool includeToolCribAndSubLocs) 
            :this(info,
                    db => db.GetOrgLocationTreeExcludeTargetBranch(locationId, includeToolCribAndSubLocs),
                    task,
                    userPrompt,
                    initialSelectedId,
                    callback)
        {}
        
        /// <summary>
        /// Enables nodes through ProfileCheck rather than a permission. It checks
        /// currentEmpIdOverride when one is given, or else the current employee's id.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, string userPrompt, int? initialSelectedId, Action<LocationTreeDisplay> callback, int? currentEmpIdOverride = null) 
            : this(info,
                    db => db.GetLocationTreeDisplay(EventLog.ROOT_LOCATION_ID, false),
                    (db, nodeId) => db.ProfileCheck(currentEmpIdOverride ?? info.CurrentEmployee.Id, nodeId),
                    userPrompt,
                    initialSelectedId,
                    callback
                  ) {
        }

        private void CancelExecute() {
            // The overlay is finished before the callback runs, so the callback sees it already
            // closed.
            base.OnFinished();

            mCallback?.Invoke(null);
        }

        private void SelectExecute() {
            // With no selection, the log shows "null" for the name and an empty Id.
            Log.Write($"User selected {mSelectedNode?.Location.Name ?? "null"} (Id: {mSelectedNode?.Location.Id})");

            base.OnFinished();

            mCallback?.Invoke(mSelectedNode?.Location);
        }
    }
}
