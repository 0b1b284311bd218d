/*
 * Hosts the admin-mode tab control and fills each tab with its view only when that tab is first
 * shown. The first selection change creates a TabController, which calls back into SetTabContent
 * with the newly selected tab. SetTabContent works on a background task and hops to the UI thread
 * to build and assign views. It then makes the shown view's data context the manager's current
 * screen. Selecting the exit tab clears that tab and the current screen and calls Exit on the
 * manager, and switching to a filtered screen raises a dialog that can clear its filters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToolControlDevice;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// Interaction logic for AdminModeView.xaml
    /// </summary>
    public partial class AdminModeView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The DataContext is cast directly, so a DataContext of any other type throws
        /// InvalidCastException, and a null DataContext yields null.
        /// </summary>
        public AdminModeManager AdminModeManager
        {
            get
            {
                return (AdminModeManager)DataContext;
            }
        }

        #region Private member variables

        /// <summary>
        /// Built on the first selection change and reused for every later one.
        /// </summary>
        private TabController mTabController;

        #endregion

        #region Constructor

        public AdminModeView()
        {
            InitializeComponent();
        }

        #endregion

        private void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //The controller has a reference to AdminModeView, so we need to wait until we load the UI to create it
            if (mTabController == null)
            {
                // The overlay argument is null when Info is not an AbstractDisplayManagerBase.
                mTabController = new TabController(AdminModeTabControl, AdminModeManager.Info, (AdminModeManager.Info as GuiShared.AbstractDisplayManagerBase)?.Overlay);
            }
            mTabController.OnTabControlSelectionChanged(sender, e, SetTabContent);
        }

        private void SetTabContent(TabItem newTab)
        {
            // Content and DataContext are dependency properties that must be read on the UI
            // thread, so both values are captured here before the background task starts.
            var newTabContentCopyForBackground = newTab?.Content;
            var adminModeManagerCopyForBackground = AdminModeManager;

            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
                if (newTab != null)
                {
                    // A view is built only for a tab that has no content yet. Later selections of
                    // the same tab skip straight to updating the current screen.
                    if (newTabContentCopyForBackground == null)
                    {
                        // Each matching branch picks the manager for the tab and a factory for its
                        // view. The factory runs later on the UI thread, because WPF controls must
                        // be created there.
                        object dataContext = null;
                        Func<object, object> getContentAction = null;

                        //There's probably a better way to do this, but this works
                        if (newTab == ToolsPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.MasterToolsManager;
                            getContentAction = (dc) =>
                            {
                                return new BasicScreen { DataContext = dc };
                            };
                        }
                        if (newTab == ToolStatesPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.ToolStatesManager;
                            getContentAction = (dc) =>
                            {
                                return new ToolStatesView { DataContext = dc };
                            };
                        }
                        if (newTab == LocationsPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.LocationsManager;
                            getContentAction = (dc) =>
                            {
                                return new BasicScreenTree { DataContext = dc };
                            };
                        }
                        if (newTab == EmployeesPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.EmployeesManager;
                            getContentAction = (dc) =>
                            {
                                return new BasicScreen { DataContext = dc };
                            };
                        }
                        if (newTab == GroupsPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.GroupsManager;
                            getContentAction = (dc) =>
                            {
                                return new BasicScreen { DataContext = dc };
                            };
                        }
                        if (newTab == HistoryPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.HistoryManager;
                            getContentAction = (dc) =>
                            {
                                return new ToolControlGUI.History.EventHistoryView { DataContext = dc };
                            };
                        }
                        if (newTab == ReportsPage)
                        {
                            dataContext = adminModeManagerCopyForBackground.ReportsManager;
                            getContentAction = (dc) =>
                            {
                                return new BasicScreen { DataContext = dc };
                            };
                        }
                        if (newTab == ExitPage)
                        {
                            // The exit tab has its content cleared on the UI thread and sets no
                            // factory. Its captured content stays null, so the current-screen step
                            // below is skipped for it.
                            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<object>(() =>
                            {
                                var retVal =  newTab.Content = null;
                                return retVal;
                            });
                            adminModeManagerCopyForBackground.CurrentScreenManager = null;
                            adminModeManagerCopyForBackground.Exit();
                        }
                        if (getContentAction != null)
                        {
                            // The new view is assigned to the captured local as well as to the
                            // tab, so the step below sees the view just created.
                            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                            {
                                newTabContentCopyForBackground = getContentAction(dataContext);
                                newTab.Content = newTabContentCopyForBackground;
                            });
                        }
                    }

                    // Content that is not a FrameworkElement leaves CurrentScreenManager as it
                    // was.
                    var vm = newTabContentCopyForBackground as FrameworkElement;
                    if (vm != null)
                    {
                        var oldScreenManager = adminModeManagerCopyForBackground.CurrentScreenManager;
                        // The view's DataContext is read on the UI thread. A data context that
                        // does not implement IAdminTabItem sets the current screen to null.
                        adminModeManagerCopyForBackground.CurrentScreenManager = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                        {
                            return vm.DataContext as IAdminTabItem;
                        });
                        // The filter warning appears only when the current screen actually
                        // changed, not when the same screen is selected again.
                        if (oldScreenManager != adminModeManagerCopyForBackground.CurrentScreenManager)
                        {
                            if (adminModeManagerCopyForBackground.CurrentScreenManager?.IsFiltered == true)
                            {
                                // A false result from the dialog clears the filters on the new
                                // current screen, and any other result leaves them in place.
                                new GuiShared.ViewModels.DialogOverlayVM(GUIStrings.FilteredViewWarning, adminModeManagerCopyForBackground.Info, x =>
                                {
                                    if (x == false)
                                    {
                                        adminModeManagerCopyForBackground.CurrentScreenManager.ClearFilters();
                                    }
                                },
                                GUIStrings.Continue,
                                GUIStrings.Clear).Launch();
                            }
                        }
                    }
                }
                else
                {
                    // With no tab selected, no screen is current.
                    adminModeManagerCopyForBackground.CurrentScreenManager = null;
                }
            });
        }
    }
}
