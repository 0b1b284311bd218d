/*
 * Hosts the admin client's main tab control and routes navigation requests either to a tab or to
 * an overlay. Tab content is built lazily: on a selection change the TabController calls
 * SetTabContent, which asks GetTabContentInfo for the tab's manager and a view factory when the
 * tab is still empty, builds the view on the UI thread and makes its IAdminTabItem the mediator's
 * CurrentScreenManager. Hot-link requests arrive on a background thread and go through the
 * TabController into ExecuteHotLink, which either selects a tab and forwards the target to its
 * screen manager or opens an overlay, each action wrapped in a PleaseWaitVM. An employee update
 * with Id -1 drops every tab's content, and any other employee reselects the dashboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Dashboard;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace AdminClient
{
    public partial class AdminMainControl: UserControl
    {
        #region Fields

        private readonly    Mediator            mMediator;
        private readonly    TabController       mTabController;

        /// <summary>
        /// Serializes GetTabContentInfo so two threads cannot pick a manager and view factory for
        /// tabs at the same time.
        /// </summary>
        private readonly    object              mGetTabContentInfoLock = new object();
        /// <summary>
        /// Set only for the ToolStatesIssuedSubTabMgdOut hot link; it stops the next SetTabContent
        /// from showing the filtered-view warning, and SetTabContent clears it once a tab has been
        /// handled.
        /// </summary>
        private             bool                mExecutingHotLink = false;

        #endregion

        #region Constructors

        public AdminMainControl(Mediator mediator)
        {
            mMediator = mediator;
            // Hot links are handled on a background thread, while employee changes touch the tab
            // control and so are delivered on the UI thread.
            mMediator.EventManager.GetEvent<HotLinkRequestEvent>().Subscribe(OnHotLinkRequestEvent, ThreadOption.BackgroundThread, true);
            mMediator.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated, ThreadOption.UIThread, true);

            // The mediator becomes the DataContext before InitializeComponent, so the XAML
            // bindings resolve against it from the start.
            DataContext = mMediator;
            InitializeComponent();
            // Built after InitializeComponent, because MainWindowTabControl exists only once the
            // XAML has loaded.
            mTabController = new TabController(MainWindowTabControl, mMediator, mMediator.Overlay);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Removes both subscriptions taken in the constructor; the event manager cannot release
        /// this control's handlers in any other way.
        /// </summary>
        public void Dispose()
        {
            mMediator.EventManager.GetEvent<HotLinkRequestEvent>().Unsubscribe(OnHotLinkRequestEvent);
            mMediator.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
        }

        public bool HasUnsavedChanges()
        {
            return mTabController.DoesSelectedTabHaveUnsavedChanges();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reacts to a change of logged-in employee: Id -1 resets the tabs, and any other employee
        /// starts again on the dashboard.
        /// </summary>
        private void OnCurrentEmployeeUpdated(WcfEmployee emp)
        {
            if (emp == null)
                return;

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Clearing the selection and every TabItem's Content makes SetTabContent rebuild
                // each view from scratch when the tab is next selected.
                if (emp.Id == -1)
                {
                    MainWindowTabControl.SelectedItem = null;
                    foreach (var item in MainWindowTabControl.Items)
                    {
                        if (item is TabItem tabItem)
                            tabItem.Content = null;
                    }
                }
                else
                {
                    MainWindowTabControl.SelectedItem = DashboardPage;
                }
            });
        }

        private void OnHotLinkRequestEvent(HotLinkNavigationInfo target)
        {
            // The TabController decides when the request runs and calls back into ExecuteHotLink
            // with the same target.
            mTabController.OnHotLinkRequestEvent(target, ExecuteHotLink);
        }

        /// <summary>
        /// Tab targets only pick a TabItem here and get their action below; overlay targets build
        /// their action directly, and an unknown type throws NotImplementedException. The work runs
        /// only when an action exists.
        /// </summary>
        private void ExecuteHotLink(HotLinkNavigationInfo target)
        {
            Action mExecuteAction = null;
            TabItem tabItem = null;
            switch (target.Type)
            {
                case HotLinkTargetTypes.DashboardTab:
                    tabItem = DashboardPage;
                    break;
                case HotLinkTargetTypes.EmployeesTab:
                    tabItem = EmployeesPage;
                    break;
                case HotLinkTargetTypes.GroupsTab:
                    tabItem = GroupsPage;
                    break;
                case HotLinkTargetTypes.LocationsTab:
                    tabItem = LocationsPage;
                    break;
                case HotLinkTargetTypes.ToolsOverlay:
                    mExecuteAction = () => new CommitToolOverlayVM(mMediator, mMediator.CurrentEmployee, target.Id).Launch();
                    break;
                case HotLinkTargetTypes.PersonalToolsOverlay:
                    mExecuteAction = () =>
                    {
                        var showActiveVM = PersonalToolsEditorVM.LoadDataFromService(mMediator, target.Id);
                        if (showActiveVM == null)
                        {
                            (new MessageOverlayVM(LocalizedText.GUIStrings.ItemNotFound, mMediator)).Launch();
                        }
                        else
                        {
                            showActiveVM.LaunchInOverlay();
                        }
                    };
                    break;
                case HotLinkTargetTypes.EmployeeSignature:
                    // The device id is -1 when the target is not an
                    // EmployeeSignatureHotLinkNavigationInfo.
                    mExecuteAction = () => new SignaturePadVM(mMediator, (target as EmployeeSignatureHotLinkNavigationInfo)?.DeviceId ?? -1, target.Id).Launch();
                    break;
                case HotLinkTargetTypes.HistoryTabForensics:
                    tabItem = HistoryPage;
                    break;
                case HotLinkTargetTypes.ToolsTabMaintenanceSubTab:
                case HotLinkTargetTypes.ToolsTab:
                    tabItem = ToolsPage;
                    break;
                case HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut:
                    // Suppresses the filtered-view dialog that would otherwise appear when this
                    // navigation switches the screen manager.
                    mExecutingHotLink = true;
                    tabItem = ToolStatesPage;
                    break;
                case HotLinkTargetTypes.IssuedToolCustodyTransferFromEmployee:
                    mExecuteAction = () =>
                    {
                        var svm = new CustodyBulkTransferVM(mMediator, null);
                        svm.Launch();
                        svm.TransferCustody(target);
                    };
                    break;
                case HotLinkTargetTypes.ToolQuantityUpdate:
                    mExecuteAction = () => FullToolQuantityUpdateLauncher.Launch(mMediator, target.Id, -1);
                    break;
                default:
                    throw new NotImplementedException($"TargetType {target.Type} not implemented");
            }

            // For tab targets this replaces the action: open overlays are closed as a user cancel,
            // the tab's manager receives the target, and the tab is then selected asynchronously
            // on the UI thread.
            if (target.Type.IsTabTarget())
            {
                mMediator?.Overlay?.ClearAllOverlays(OverlayFinishTypes.UserCancel);
                mExecuteAction = () =>
                {
                    // GetTabContentInfo is used only for its dataContext, so the manager gets the
                    // hot link even if the tab's view has not been built yet.
                    if (GetTabContentInfo(tabItem).dataContext is IAdminTabItem iAdminTabItem)
                        iAdminTabItem.ExecuteHotLink(target);

                    ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() => MainWindowTabControl.SelectedItem = tabItem);
                };
            }

            if (mExecuteAction != null)
                new PleaseWaitVM(mExecuteAction, LocalizedText.GUIStrings.PleaseWait, mMediator).Launch();
        }

        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mTabController.OnTabControlSelectionChanged(sender, e, SetTabContent);
        }

        private void SetTabContent(TabItem newTab)
        {
            // The Content is read here on the calling thread so the background action can tell
            // whether the tab still needs its view built.
            object newTabContentCopyForBackground = newTab?.Content;

            (new PleaseWaitVM(() =>
            {
                if (newTab != null)
                {
                    // Only empty tabs are built, so every tab's view is created once and is then
                    // reused until an employee reset clears it.
                    if (newTabContentCopyForBackground == null)
                    {
                        var (getContentAction, dataContext) = GetTabContentInfo(newTab);
                        if (getContentAction != null)
                            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                            {
                                // WPF elements have to be created on the UI thread, so both the
                                // view and its assignment to the tab are marshalled there.
                                newTabContentCopyForBackground = getContentAction(dataContext);
                                newTab.Content = newTabContentCopyForBackground;
                            });

                    }

                    if (newTabContentCopyForBackground is FrameworkElement tabContentElement)
                    {
                        // The previous manager is kept so that the filter warning appears only
                        // when the active screen manager actually changes.
                        var old = mMediator.CurrentScreenManager;
                        // The DataContext of a WPF element is read on the UI thread; a view whose
                        // DataContext is not an IAdminTabItem leaves CurrentScreenManager null.
                        mMediator.CurrentScreenManager = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => tabContentElement.DataContext as IAdminTabItem);
                        if (!mExecutingHotLink && !ReferenceEquals(old, mMediator.CurrentScreenManager))
                        {
                            // A filtered screen asks the user whether to keep the filters: yes
                            // continues, and no clears them through ClearFilters.
                            if (mMediator.CurrentScreenManager?.IsFiltered ?? false)
                            {
                                (new DialogOverlayVM(
                                    LocalizedText.GUIStrings.FilteredViewWarning,
                                    mMediator,
                                    yesText: LocalizedText.GUIStrings.Continue,
                                    noText: LocalizedText.GUIStrings.Clear,
                                    callback: response => { if (!response) mMediator.CurrentScreenManager.ClearFilters(); })).Launch();
                            }
                        }
                    }

                    // The flag is cleared only after a non-null tab, so a hot link suppresses
                    // exactly one warning check.
                    mExecutingHotLink = false;
                }
                else
                {
                    // With no tab selected, no screen manager is current.
                    mMediator.CurrentScreenManager = null;
                }
            }, LocalizedText.GUIStrings.PleaseWait, mInfo: mMediator)).Launch();
        }

        /// <summary>
        /// Maps a tab by reference identity to its mediator manager and a factory that builds its
        /// view with that manager as DataContext; a tab that matches none returns (null, null), and
        /// SetTabContent then builds nothing.
        /// </summary>
        private (Func<object, object> getContentAction, object dataContext) GetTabContentInfo(TabItem tabItem)
        {
            //NOTE: We MUST get the dataContext BEFORE we set the content which is what this method does
            object dataContext = null;
            Func<object, object> getContentAction = null;

            // Do not allow to create the tabs at the same time from different threads
            lock (mGetTabContentInfoLock)
            {
                if (ReferenceEquals(tabItem, DashboardPage))
                {
                    dataContext = mMediator.WidgetManager;
                    getContentAction = dc => new WidgetManagerCustomView { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, ToolsPage))
                {
                    dataContext = mMediator.MasterToolsManager;
                    getContentAction = dc => new BasicScreen() { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, ToolStatesPage))
                {
                    dataContext = mMediator.ToolStatesManager;
                    getContentAction = dc => new ToolControlGUI.Reports.ReportDisplay.ToolStatesView() { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, LocationsPage))
                {
                    dataContext = mMediator.LocationsManager;
                    getContentAction = dc => new BasicScreenTree() {DataContext = dc};
                }

                if (ReferenceEquals(tabItem, EmployeesPage))
                {
                    dataContext = mMediator.EmployeesManager;
                    getContentAction = dc => new BasicScreen() { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, GroupsPage))
                {
                    dataContext = mMediator.GroupsManager;
                    getContentAction = dc => new BasicScreen() { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, HistoryPage))
                {
                    dataContext = mMediator.HistoryManager;
                    getContentAction = dc => new ToolControlGUI.History.EventHistoryView() { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, ReportsPage))
                {
                    dataContext = mMediator.ReportsManager;
                    getContentAction = dc => new BasicScreen() { DataContext = dc };
                }

                if (ReferenceEquals(tabItem, SettingsPage))
                {
                    dataContext = mMediator.SettingsManager;
                    getContentAction = dc => new BasicScreenTree() { DataContext = dc };
                }
            }

            // Callers that need only the manager can ignore the factory; SetTabContent runs it
            // later on the UI thread.
            return (getContentAction, dataContext);
        }

        #endregion
    }
}
