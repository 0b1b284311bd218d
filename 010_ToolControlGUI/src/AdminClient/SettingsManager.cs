/*
 * Builds a fixed tree of admin settings pages once, at construction, and exposes it to the screen
 * as a collection view. Selecting a node moves that node's editor view model into the detail
 * panel. The Network Setup branch only gets its pages when the current employee holds the network
 * supervisor permission, which is read from the database first. Search walks the tree
 * breadth-first through a stored enumerator, so each run resumes after the previous match.
 * Changing the filter text, reaching the end of the tree or disposing drops the enumerator, so the
 * next search starts again from the first top-level node.
 */
using GuiShared;
using ToolControlSystem;
using Database;
using GuiShared.ViewModels;
using ToolControlGUI.Employees.Tokens;
using ToolControlGUI.HardwareInterfaces.RFIDeas;
using ToolControlGUI.Parameters;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared;
using ToolControlGUI.TechnicalSupport;
using ToolControlGUI.UserDefinedFields;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.TrackingBags;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.Locations.Profiles;
using GuiShared.GuiUpdaters;
using Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using static ToolControlSystem.LocalizedText.GUIStrings;
using static ToolControlSystem.LocalizedEnums.EnumStrings;
using ToolControlSystem.DisplayClasses;
namespace ToolControlGUI.AdminClient
{
    //=================================================================================
    /// <summary>
    /// Admin "Settings" screen.
    /// </summary>
    public class SettingsManager : AbstractAdminDisplayManager
    {
        /// <summary>
        /// Holds the search position between executions; null means the next search starts a fresh
        /// pass from the top of the tree.
        /// </summary>
        private IEnumerator<SettingsTreeNode> mSearchEnumerator;
        /// <summary>
        /// Records whether the current pass has matched at least once, which picks the end-of-list
        /// message over the no-match message when the pass runs out.
        /// </summary>
        private bool mSearchFoundAMatch;

        /// <summary>
        /// Holds only the top-level nodes; deeper levels hang off each node's Children and Parent.
        /// </summary>
        public List<SettingsTreeNode> TreeView { get; }

        /// <summary>
        /// -1 means not using this
        /// </summary>
        private readonly int mSearchIdTarget = -1;
        /// <summary>
        /// Kept as IAdminInfo for the view models that take that type (About, Service
        /// Configuration); the other pages use the base class's mInfo.
        /// </summary>
        private readonly IAdminInfo mAdminInfo;


        //---------------------------------------------------------------------------------
        public SettingsManager(IAdminInfo info)
        :base(info,
        new AdminDisplayManagerConfig
        {
            DetailsControl = null,
            SupportsDeactivate = false,
            SupportsAddNew = false,
        },
        ToolControlSystem.Enums.ConditionLocations.AdminSettingsStatusBar,
        ToolControlSystem.Enums.ConditionLocations.AdminSettingsDetailPanelSetup,
        ToolControlSystem.Enums.ConditionLocations.AdminSettingsDetailPanelTroubleshooting,
        ToolControlSystem.Enums.ConditionLocations.AdminSettingsDetailPanelHelp,
        ToolControlSystem.Enums.ConditionLocations.AdminSettingsDetailPanelLicenses,
        ToolControlSystem.Enums.ConditionLocations.AdminSettingsDetailPanelMissing,
        null,
        true)
        {
            // Must be assigned before BuildSettings runs, because the tree's factory lambdas read
            // this field.
            mAdminInfo = info;
            TreeView = new List<SettingsTreeNode>();
            // The list is filled completely before the view is created, because nothing is added
            // to TreeView after this point.
            BuildSettings();

            // The default collection view is created on the UI thread so that the screen can bind
            // to it there.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(TreeView));

            // The command can only run while a multi-filter exists and is active; a null filter
            // leaves it disabled.
            SearchExecuteCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ToolControlSystem.Enums.ConditionLocations.AdminSettingsSearchSearchExecuteCommandCommRoom,
                GuiShared.HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = (x) => mMultiFilter?.IsActive ?? false,
                ExecuteDelegate = (x) => this.ExecuteSearch(),
            };
        }

        //---------------------------------------------------------------------------------
        public override void Dispose()
        {
            // Releases the paused breadth-first iterator before the base class tears down the
            // rest.
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
            base.Dispose();
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Base class method override
        /// </summary>
        protected override void FilterChanged()
        {
            // The tree is never narrowed by the filter; search selects matching nodes instead of
            // hiding the rest, so IsFiltered stays false.
            IsFiltered = false;
        }

        //---------------------------------------------------------------------------------
        protected override void FilterTextChanged(string newText)
        {
            // New text invalidates the saved position, so the next search restarts at the first
            // top-level node and resets the match flag.
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
        }

        //---------------------------------------------------------------------------------
        public ICommand SearchExecuteCommand { get; }

        //---------------------------------------------------------------------------------
        private IEnumerable<SettingsTreeNode> TraverseBreadthFirst()
        {
            // Queue order gives breadth-first results: every top-level node first, then all their
            // children, then grandchildren. For example, About, Network Setup and System
            // Configuration come out before any child of Network Setup.
            var queue = new Queue<SettingsTreeNode>();
            foreach (var node in TreeView)
            {
                queue.Enqueue(node);
            }

            while (queue.Count > 0)
            {
                // Remove the node from the queue and return it
                var current = queue.Dequeue();
                // Iteration pauses here between MoveNext calls, which is what lets ExecuteSearch
                // resume from its last match.
                yield return current;

                // Enqueue all children of the current node
                foreach (var child in current.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        //---------------------------------------------------------------------------------
        private void ExecuteSearch()
        {
            Log.Write($"User input: filterIndex {mSelectedFilterChoiceIndex} filterText {FilterText} searchIdTarget {mSearchIdTarget}");
            // Starting a pass also clears the match flag, so an earlier pass does not change the
            // closing message.
            if (mSearchEnumerator is null)
            {
                mSearchEnumerator = TraverseBreadthFirst().GetEnumerator();
                mSearchFoundAMatch = false;
            }
            while (mSearchEnumerator.MoveNext())
            {
                // Null entries are skipped rather than matched.
                if (mSearchEnumerator.Current is null)
                {
                    continue;
                }

                var node = mSearchEnumerator.Current;
                // With no filter the node counts as a non-match, so the pass runs to the end and
                // reports no match.
                if (mMultiFilter?.IsMatch(node.DisplayName) ?? false)
                {
                    // Only the immediate parent is expanded; for a page two levels down, such as a
                    // user-defined-field page under System Configuration, the outer branch keeps
                    // its own expanded state.
                    if (node.Parent != null)
                        node.Parent.IsExpanded = true;
                    mSearchFoundAMatch = true;
                    node.IsSelected = true;
                    // Returning here keeps the enumerator alive, so the next run continues with
                    // the node after this one.
                    return;
                }
            }

            // End of list, did not find a match
            new MessageOverlayVM(mSearchFoundAMatch ? ToolControlSystem.LocalizedText.GUIStrings.SearchEndOfList : ToolControlSystem.LocalizedText.GUIStrings.SearchNoMatch, mInfo).Launch();
            // After the message the position is discarded, so the next search wraps around to the
            // top.
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
        }

        //---------------------------------------------------------------------------------
        protected override ToolControlSystem.Enums.Permissions GetAddPermission()
        {
            // Adding is turned off in the constructor's config (SupportsAddNew is false), so
            // reaching this throws.
            throw new Exception("Does not support adding");
        }

        //---------------------------------------------------------------------------------
        private void BuildSettings()
        {
            // Build node list that requires the DB connection before adding all nodes
            // we need to do this since we bind to a collection (TreeView) that does not support threading
            bool[] permissions;
            // Permissions are loaded first, on the calling thread, so that every node can be added
            // in one pass before the view is bound.
            using (var conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // The result is indexed by the Permissions enum value and combines the employee's
                // permissions at the root location.
                permissions = new Database.Update.ProfileDb(conn, false).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID);
            }

            TreeView.Add(new SettingsTreeNode(About, () => new AboutVM(mAdminInfo), null));

            // Without this permission the Network Setup node is still added, but with no children.
            bool includeNetworkStuff = permissions[(int)ToolControlSystem.Enums.Permissions.NetworkSetupSupervisor];
            var network = new SettingsTreeNode(NetworkSetup, null);
            if (includeNetworkStuff)
            {
                network.Children.Add(new SettingsTreeNode(ServiceConfiguration, () => new ServiceConfigurationVM(mAdminInfo), network));
                // Editors given () => this.IsChanged can query the manager's current changed state
                // whenever they need it.
                network.Children.Add(new SettingsTreeNode(SMTP, () => new SmtpMailServerConfigurationVM(mInfo, () => this.IsChanged), network));
                network.Children.Add(new SettingsTreeNode(Authentication, () => new AuthenticationEditorVM(mInfo, () => this.IsChanged), network));
                network.Children.Add(new SettingsTreeNode(ApiTokens, () => new ApiTokenEditorVM(mInfo), network));
                network.Children.Add(new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.LocalFileServers, network));
            }
            TreeView.Add(network);

            var sysConfig = new SettingsTreeNode(SystemConfiguration, () => new SystemObjectsEditorVM(mInfo), null);
            sysConfig.Children.Add(new SettingsTreeNode(HotLinkTargetTypes_DashboardTab, () => new AdminDashboardCustomEditorVM(mInfo), sysConfig));
            sysConfig.Children.Add(new SettingsTreeNode(ProfilePermissions, () => new ProfilePermissionsEditorVM(mInfo, () => this.IsChanged), sysConfig));
            sysConfig.Children.Add(new SettingsTreeNode(ProfileGranting, () => new ProfileGrantingEditorVM(mInfo, () => this.IsChanged), sysConfig));
            sysConfig.Children.Add(new SettingsTreeNode(IssuedToolPastDue, () => new IssuedToolPastDueTimeVM(mInfo, () => this.IsChanged), sysConfig));
            sysConfig.Children.Add(new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.TrackingBags, () => new AdminTrackingBagsEditorVM(mInfo), sysConfig));
            sysConfig.Children.Add(new SettingsTreeNode(ToolDisplayFormatting, () => new ToolDisplayFormattingEditorVM(mInfo, () => this.IsChanged), sysConfig));

            var udf = new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.UserDefinedFields, sysConfig);
            // Adds one child per UserDefinedFieldTargets value. Tool gets its dedicated editor,
            // and every other target gets the generic table editor for that type.
            foreach (ToolControlSystem.Enums.UserDefinedFieldTargets udfType in Enum.GetValues(typeof(ToolControlSystem.Enums.UserDefinedFieldTargets)))
            {
                if (udfType == ToolControlSystem.Enums.UserDefinedFieldTargets.Tool)
                {
                    udf.Children.Add(new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.Tool, () => new UserDefinedFieldsEditorVM(mInfo, () => this.IsChanged), udf));
                }
                else
                {
                    // Each loop iteration captures its own udfType, so each lambda builds the
                    // editor for its own target and not for the last value.
                    udf.Children.Add(new SettingsTreeNode(udfType.GetUserFacingObjectTypeName(), () => new UdfTableEditorVM(udfType, mInfo, () => this.IsChanged), udf));
                }
            }

            sysConfig.Children.Add(udf);

            var global = new SettingsTreeNode(DeviceGlobalSettings, sysConfig);
            global.Children.Add(new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.DeviceUnlockBannerMenuOption, () => new DeviceBannerEditorVM(mInfo, () => this.IsChanged), global));
            global.Children.Add(new SettingsTreeNode(DeviceShutdownPowerOffDelayMenuOption, () => new DeviceShutdownDelayEditorVM(mInfo, () => this.IsChanged), global));

            // The label joins two localized strings with ": ", and the editor gets the base
            // class's update callback for the value it passes in.
            global.Children.Add(new SettingsTreeNode(BadgeScanner + ": " + Format,
                () => new BadgeFormatUploadVM(mInfo, () => this.IsChanged, x => GetUpdateCallback(x)),
                global));
            sysConfig.Children.Add(global);

            TreeView.Add(sysConfig);

            TreeView.Add(new SettingsTreeNode(Import, () => new ImportSelectorVM(mInfo), null));

            var diagnostics = new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.Diagnostics, () => new DiagnosticsVM(mInfo), null);
            TreeView.Add(diagnostics);

            var localSetup = new SettingsTreeNode(LocalSettings, null);
            localSetup.Children.Add(new SettingsTreeNode(ToolControlSystem.LocalizedText.GUIStrings.Printers, () => new AdminPrintersEditorVM(mInfo), localSetup));
            TreeView.Add(localSetup);

            TreeView.Add(new SettingsTreeNode(GetSupport, () => new SupportContactInfoVM(mInfo), null));
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Called when object is changed from another operator
        /// </summary>
        private void UpdateWhileEditingCallback(bool ignoreUpdate, WcfServiceParameters parms)
        {
            // Updates flagged to be ignored return without refreshing the detail panel.
            if (ignoreUpdate)
            {
                return;
            }

            // notify the existing detail view
            SelectedScreenObject = SelectedScreenObject;
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Base class override, called when user selects an item in the list of rows
        /// </summary>
        protected override void OnSelectedScreenObjectChanged(ToolControlSystem.Interfaces.IScreenObject value)
        {
            // A null selection or a non-settings object yields a null DetailsControl, which clears
            // the detail panel.
            var node = value as SettingsTreeNode;
            DetailsControl = node?.DetailsControlVM;
            Log.Write ("Selected object is " + node?.DisplayName);
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Base class override, called when a hyperlink is clicked, e.g. on the dashboard
        /// </summary>
        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            // we don't generate hot links in here
        }
    }
}
