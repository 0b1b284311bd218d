/*
 * A picker overlay shows a list of screen objects, sorted by display name and narrowed by a
 * case-insensitive substring filter, and hands the chosen object, or null on cancel, to a
 * callback. The constructor builds the collection view on the UI thread and attaches
 * ListViewFilter to it. Setting FilterText refreshes that view, which runs the filter again on
 * every item. Select can execute only while an item is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlOperations;
using ToolControlSystem;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using BaseThreadHelper = ToolControlOperations.BaseThreadHelper;
using GUIStrings = ToolControlSystem.LocalizedText.GUIStrings;
using IScreenObject = ToolControlSystem.Interfaces.IScreenObject;

namespace ToolControlGUI.Shared.SelectorLists
{
    public class ListPickerOverlayVM : AbstractOverlayVM
    {
        private List<IScreenObject> mItemList;
        private IScreenObject mSelectedScreenObject;
        private readonly Action<IScreenObject> mCallback;

        protected string mFilterText = string.Empty;

        public ListPickerOverlayVM(IDisplayManagerInfo info, string userPrompt, IEnumerable<IScreenObject> itemList, int? initialSelectedId, Action<IScreenObject> callback)
            : base(info)
        {
            this.mCallback = callback;

            this.Instructions = userPrompt;

            // ToList gives the view its own list, so later changes to the caller's sequence do not
            // show in the picker.
            this.mItemList = itemList.ToList();

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The view is built and configured on the UI thread; the filter is attached before
                // the sort is added.
                this.ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(this.mItemList);
                this.ScreenObjectCollectionView.Filter = this.ListViewFilter;
                // The sort names its property by string, so it depends on the items exposing a
                // property called DisplayName.
                this.ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            });
            
            if (initialSelectedId.HasValue)
            {
                // If no item has the requested Id, FirstOrDefault yields null; nothing is selected
                // and Select stays disabled.
                this.SelectedScreenObject = itemList.FirstOrDefault((IScreenObject item) => item.Id == initialSelectedId.Value);
            }
            else
            {
                this.mSelectedScreenObject = null;
            }

            this.SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.GenericDevSelectorScreen_SELECT_BUTTON, HandlerType.DisplayOverlay, false)
            {
                CanExecuteDelegate = x => this.SelectedScreenObject != null,
                ExecuteDelegate = x => this.SelectExecute()
            };

            this.CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.GenericDevSelectorScreen_CANCEL_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.CancelExecute()
            };
        }

        public string Instructions { get; }

        public ICollectionView ScreenObjectCollectionView
        {
            get;
            private set;
        }

        public IScreenObject SelectedScreenObject
        {
            get
            {
                return this.mSelectedScreenObject;
            }
            set
            {
                this.mSelectedScreenObject = value;
                this.OnPropertyChanged("SelectedScreenObject");
            }
        }

        public string FilterText
        {
            get
            {
                return this.mFilterText;
            }
            set
            {
                this.mFilterText = value;
                this.OnPropertyChanged("FilterText");
                // There is no old-versus-new check, so assigning the same text still raises the
                // notification and refreshes the whole view.
                BaseThreadHelper.RefreshOnUIThread(this.ScreenObjectCollectionView, true);
            }
        }

        /// <summary>
        /// Items that are not screen objects are hidden, and blank or whitespace text shows
        /// everything. Otherwise an item is kept when its name contains the text, ignoring case:
        /// "pump" keeps "Main PUMP 2" and drops "Valve 1". A null DisplayName counts as empty, so
        /// that item is hidden by any non-blank filter.
        /// </summary>
        public bool ListViewFilter(object item)
        {
            var screenObject = item as IScreenObject;
            if (screenObject == null)
            {
                return false;
            }
            if (!string.IsNullOrWhiteSpace(this.mFilterText) && (screenObject.DisplayName ?? string.Empty).IndexOf(this.mFilterText, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            return true;
        }

        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        private void CancelExecute()
        {
            // The overlay's finish handling runs before the caller is told, and cancel reports
            // null as the chosen object.
            this.OnFinished();
            this.mCallback?.Invoke(null);
        }

        private void SelectExecute()
        {
            Log.Write($"User selected {(this.mSelectedScreenObject?.DisplayName ?? "null")} (Id: {(this.mSelectedScreenObject)?.Id})");
            this.OnFinished();
            // The selection may already be null here only if execution bypasses CanExecute; the
            // null-safe log and callback tolerate it.
            this.mCallback?.Invoke(this.mSelectedScreenObject);
        }
    }
}
