/*
 * Guards tab changes and hotlink navigation against losing unsaved edits. Both paths first ask the
 * selected tab's admin content, found through its DataContext, whether it has changes; hotlinks
 * also check changed overlays. When changes exist, a dialog is launched on a background task and
 * its yes, no or dismiss answer is handled by an OnUserUnsavedChangesResponse overload that saves
 * or clears. After that, hotlinks are rerun from the start, and tab changes set the selected tab.
 * Work runs through the error handler factory, and the tab control is set from background work
 * through the UI thread helper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared
{
    public class TabController
    {
        private readonly TabControl mTabControl;
        private readonly IDisplayManagerInfo mInfo;
        private readonly OverlayManager mOverlayManager;

        public TabController(TabControl tabControl, IDisplayManagerInfo info, OverlayManager overlayManager)
        {
            this.mTabControl = tabControl;
            this.mInfo = info;
            this.mOverlayManager = overlayManager;
        }

        #region Hotlinking

        /// <summary>
        /// A null target does nothing. Tab changes are checked before overlays, so a dirty tab is
        /// handled first and overlays are checked when the request is rerun after the save or
        /// clear.
        /// </summary>
        public void OnHotLinkRequestEvent(HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLink)
        {
            this.mInfo.ErrorHandlerFactory.Invoke(() =>
                {
                    if (target != null)
                    {
                        var oldTab = this.mTabControl.SelectedItem as TabItem;
                        if (this.DoesTabHaveUnsavedChanges(oldTab, out string changesType))
                        {
                            Log.Write(@"Unsaved changes on old tab, prompting user for action");
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.OnHotLinkRequestEvent, this.mInfo, () =>
                            {
                                Action<bool?> userResponseHandler = resp => OnUserUnsavedChangesResponse(oldTab, target, executeHotLink, resp);
                                new DialogUnsavedChangesVM(this.mInfo, userResponseHandler, changesType).Launch();
                            });
                        }
                        else if (this.mOverlayManager?.IsChanged ?? false)
                        {
                            var changedOverlays = this.mOverlayManager.GetChangedOverlays();
                            // Prompting is offered only if every changed overlay can save or clear
                            // on request; otherwise the user gets a warning and the hotlink is
                            // dropped.
                            if (changedOverlays.All(i => i.SupportsSaveClearChanges))
                            {
                                Log.Write(@"Unsaved changes on overlay(s), prompting user for action");
                                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.OnHotLinkRequestEvent, this.mInfo, () =>
                                {
                                    Action<bool?> userResponseHandler = resp => OnUserUnsavedChangesResponse(changedOverlays, target, executeHotLink, resp);
                                    new DialogUnsavedChangesVM(this.mInfo, userResponseHandler).Launch();
                                });   
                            }
                            else
                            {
                                Log.Write(@"Unsaved changes on overlay(s), auto save/clear not supported, hot link request was cancelled");
                                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.OnHotLinkRequestEvent, this.mInfo, () =>
                                {
                                    new MessageOverlayVM(GUIStrings.UnsavedChangesWarning, this.mInfo).Launch();
                                });
                            }
                        }
                        else
                        {
                            Log.Write(target.LogInfo());
                            // Reached only when neither the tab nor any overlay has changes.
                            executeHotLink?.Invoke(target);
                        }
                    }
                },
                ConditionLocations.OnHotLinkRequestEvent);
        }

        /// <summary>
        /// A dismissed dialog (null) ends here without navigating. Both other answers rerun
        /// OnHotLinkRequestEvent, so the unsaved-change checks run again before the hotlink
        /// executes.
        /// </summary>
        private void OnUserUnsavedChangesResponse(TabItem oldTab, HotLinkNavigationInfo target, Action<HotLinkNavigationInfo> executeHotLinkCallback, bool? userSaveChangesChoice)
        {
            this.mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (userSaveChangesChoice == true)
                {
                    // Complete the action based on user input: Save changes, Save and complete action.
                    if (this.GetAdminTabContentFromTab(oldTab)?.SaveChanges(() =>
                        {
                            ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
                            {
                                this.OnHotLinkRequestEvent(target, executeHotLinkCallback);
                            });
                        }) ?? true)
                    {
                        // A true result from SaveChanges, or a tab with no admin content, reruns
                        // the request at once; the callback passed in reruns it on the UI thread
                        // whenever the tab invokes it.
                        this.OnHotLinkRequestEvent(target, executeHotLinkCallback);
                    }
                }
                else if (userSaveChangesChoice == false)
                {
                    // Complete the action based on user input: Clear changes, Clear and complete action.
                    this.GetAdminTabContentFromTab(oldTab)?.ClearChanges();

                    this.OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
            }, ConditionLocations.OnUserUnsavedChangesResponseHotLink, HandlerType.DisplayOverlay);
        }

        /// <summary>
        /// Overlays are saved in list order; the first failed save returns without navigating and
        /// leaves any later overlays unsaved.
        /// </summary>
        private void OnUserUnsavedChangesResponse(System.Collections.Generic.List<AbstractOverlayBaseVM> changedOverlays, 
                                                   HotLinkNavigationInfo target, 
                                                   Action<HotLinkNavigationInfo> executeHotLinkCallback, 
                                                   bool? userSaveChangesChoice)
        {
            this.mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (userSaveChangesChoice == true)
                {
                    // Complete the action based on user input: Save changes, Save and complete action.
                    foreach (var overlay in changedOverlays)
                    {
                        // Break if a save fails to stop chain
                        if (!overlay.SaveChanges())
                        {
                            return;
                        }
                    }

                    this.OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
                else if (userSaveChangesChoice == false)
                {
                    // Complete the action based on user input: Clear changes, Clear and complete action.
                    changedOverlays.ForEach(c => c.ClearChanges());

                    // After clearing, the rerun finds no overlay changes, assuming ClearChanges
                    // resets them.
                    this.OnHotLinkRequestEvent(target, executeHotLinkCallback);
                }
            }, ConditionLocations.OnUserUnsavedChangesResponseOverlays, HandlerType.DisplayOverlay);
        }

        #endregion

        #region Tab Control

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes from controls inside
        /// the tabs also arrive here; the OriginalSource and sender checks keep only changes made
        /// on this tab control itself.
        /// </summary>
        public void OnTabControlSelectionChanged(object sender, SelectionChangedEventArgs e, Action<TabItem> setTabContentCallback)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (e.OriginalSource == this.mTabControl)
                {
                    if (!sender.Equals(this.mTabControl))
                    {   // Ignore event if not raised by parent tab
                        return;
                    }

                    TabItem oldTab = null, newTab = null;
                    if (e.RemovedItems.Count > 0)
                    {
                        // Only the first removed and added items are used, since a tab control has
                        // a single selected tab.
                        oldTab = e.RemovedItems[0] as TabItem;
                    }

                    if (e.AddedItems.Count > 0)
                    {
                        newTab = e.AddedItems[0] as TabItem;
                    }

                    Log.Write($"Tab changed from {oldTab?.Name ?? @"null"} to {newTab?.Name ?? @"null"}");

                    // Triggered when the RemovedItems count is > 0 (i.e. the user is attempting to change the tab)
                    if (oldTab != null)
                    {
                        // With no old tab, such as on the first selection, there is nothing to
                        // save and the new tab is loaded directly.
                        if (this.DoesTabHaveUnsavedChanges(oldTab, out var changesType))
                        {
                            // Lock out of tab control and offer save dialog
                            e.Handled = true;
                            Log.Write(@"Unsaved changes, prompting user for action");
                            // Lock back into the current tab
                            this.mTabControl.SelectedItem = oldTab;
                            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.OnTabControlSelectionChanged, this.mInfo, () =>
                            {
                                Action<bool?> userResponseHandler = resp => OnUserUnsavedChangesResponse(oldTab, newTab, resp);
                                new DialogUnsavedChangesVM(this.mInfo, userResponseHandler, changesType).Launch();
                            });
                            return;
                        }
                    }

                    // Not reached when the prompt is shown; the tab is then loaded later, when the
                    // dialog answer sets SelectedItem again.
                    setTabContentCallback?.Invoke(newTab);
                }
            }, ConditionLocations.OnTabControlSelectionChanged);
        }

        /// <summary>
        /// Yes saves and moves to the new tab only if the save succeeds or the tab has no admin
        /// content, staying on the old tab otherwise; no clears and moves; a dismissed dialog keeps
        /// the old tab.
        /// </summary>
        private void OnUserUnsavedChangesResponse(TabItem oldTab, TabItem newTab, bool? userSaveChangesChoice)
        {
            this.mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                #region User selects neither save or clear
                if (userSaveChangesChoice == null)
                {
                    // If neither is selected force tab to stay on original tab
                    this.mTabControl.SelectedItem = oldTab;
                    return;
                }
                #endregion

                #region Save current tabs changes (if fail, stay on the old tab)
                    var tabContent = this.GetAdminTabContentFromTab(oldTab);
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.OnUserUnsavedChangesResponse, this.mInfo, () =>
                    {
                        object selectedItem;
                        if (userSaveChangesChoice == true)
                        {
                            // If save fails stay on the old tab
                            selectedItem = (tabContent?.SaveChanges() ?? true) ? newTab : oldTab;  
                        }
                        else
                        {
                            tabContent?.ClearChanges();
                            selectedItem = newTab;
                        }

                        // The choice is made on a background task, so SelectedItem is set through
                        // the UI thread helper; this raises SelectionChanged again and sends the
                        // move through the checks above.
                        ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<object>(() => this.mTabControl.SelectedItem = selectedItem);
                    });
                #endregion
            }, ConditionLocations.OnUserUnsavedChangesResponse, HandlerType.DisplayOverlay);
        }

        /// <summary>
        /// A tab whose content has no IAdminTabItem data context counts as unchanged and gives a
        /// null changesType.
        /// </summary>
        private bool DoesTabHaveUnsavedChanges(TabItem tab, out string changesType)
        {
            changesType = null;
            return this.GetAdminTabContentFromTab(tab)?.IsChangedWithInfo(out changesType) ?? false;
        }

        /// <summary>
        /// Overlay changes are not included here, unlike the hotlink check.
        /// </summary>
        public bool DoesSelectedTabHaveUnsavedChanges()
        {
            // Check the status of the tab only
            return this.DoesTabHaveUnsavedChanges(this.mTabControl.SelectedItem as TabItem, out _);
        }

        public IAdminTabItem GetAdminTabContentFromTab(TabItem tab)
        {
            // Null when the tab is null, its content is not a FrameworkElement, or its DataContext
            // is not an IAdminTabItem.
            return (tab?.Content as FrameworkElement)?.DataContext as IAdminTabItem;
        }

        #endregion
    }
}
