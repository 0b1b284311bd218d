#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.Timers;
using GuiShared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// View model for the screen object list selector, which allows users to choose from a list of T objects
    /// and displays user instructions about the task.
    /// </summary>
    /// <typeparam name="T">Type of object the list to be selected from.</typeparam>
    public abstract class AbstractScreenObjectListSelectorVM<T> : NotifyPropertyChangedBase, IDisposable
        where T : class, IScreenObject
    {
        #region Fields

        protected IDisplayManagerInfo mInfo;

        protected ObservableCollectionRange<T> mItems;

        private CollectionViewSource mScreenObjectsView;

        private T mSelectedScreenObject;

        private string mFilterText;
        private OneShotTimer mFilterDelayTimer;
        #endregion

        protected AbstractScreenObjectListSelectorVM(IDisplayManagerInfo info,
                                                     IEnumerable<T> items,
                                                     string instructions,
                                                     int? initialSelectionId = null,
                                                     bool showInstructionsInControl = true,
                                                     bool showSearchIcon = false,
                                                     string choicesTitle = null)
        {
            mInfo = info;
            UserInstructions = instructions;
            ShowInstructionsInControl = showInstructionsInControl;
            ShowSearchIcon = showSearchIcon;
            ChoicesTitle = choicesTitle ?? GUIStrings.Available;

            mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);

            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractScreenObjectListSelectorVM_ClearCommand)
            {
                ExecuteDelegate = x => ClearCommandExecute(),
                CanExecuteDelegate = x => ClearCommandCanExecute()
            };

            SelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractScreenObjectListSelectorVM_SelectedCommand)
            {
                ExecuteDelegate = x => SelectedCommandExecute((T)x),
                CanExecuteDelegate = x => true
            };

            FilterReturnPress = new AdvancedCommand(info.ErrorHandlerFactory, Location_FilterReturnPress)
            {
                ExecuteDelegate = x => FilterReturnPressExecute((string)x),
                CanExecuteDelegate = x => true
            };

            // The items are copied before entering the UI thread so the enumerable is read on the
            // calling thread.
            var itemList = items.ToList();
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mItems = new ObservableCollectionRange<T>(itemList);
                mScreenObjectsView = new CollectionViewSource() { Source = mItems };
                ScreenObjectsView = mScreenObjectsView.View;
                ScreenObjectsView.Filter = ScreenObjectsViewFilter;
                ScreenObjectsView.SortDescriptions.Add(new SortDescription(nameof(IScreenObject.DisplayName), ListSortDirection.Ascending));
            });

            // If the id is not found, or none is given, the view's current item is set to null.
            T item = null;

            if (initialSelectionId != null)
            {
                item = mItems.FirstOrDefault(i => i.Id == initialSelectionId);
            }

            ThreadHelper.MoveCurrentToOnUIThread(ScreenObjectsView, item);
        }

        /// <summary>
        /// Gets the instructions on the selector.
        /// </summary>
        public string UserInstructions { get; }

        /// <summary>
        /// Gets if the instructions should show in the control.
        /// </summary>
        public bool ShowInstructionsInControl { get; }

        /// <summary>
        /// Gets the title of the choices.
        /// </summary>
        public string ChoicesTitle { get; }


        #region Binding Properties

        /// <summary>
        /// Gets the collection of items in the list to be selected.
        /// </summary>
        public ICollectionView ScreenObjectsView { get; private set; }

        /// <summary>
        /// Gets or sets the screen object picked by the user in the list.
        /// </summary>
        public T SelectedScreenObject
        {
            get => mSelectedScreenObject;
            set
            {
                // Picking an item copies its name into the filter, which then narrows the list to
                // matching names.
                if (value != null)
                {
                    FilterText = value.DisplayName;
                }
                else if (mSelectedScreenObject != null && mSelectedScreenObject.DisplayName.Equals(FilterText))
                {
                    FilterText = string.Empty;
                }

                mSelectedScreenObject = value;
                OnPropertyChanged(nameof(SelectedScreenObject));
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the command that clears the user choice.
        /// </summary>
        public ICommand ClearCommand { get; }

        /// <summary>
        /// Checks if the clear command can be executed.
        /// </summary>
        /// <returns><c>true</c> if true, otherwise <c>false</c>.</returns>
        protected virtual bool ClearCommandCanExecute()
        {
            return false;
        }

        /// <summary>
        /// Resets the list content.
        /// </summary>
        protected virtual void ClearCommandExecute()
        {

        }

        #endregion
        

        /// <summary>
        /// Gets the command that sets the item for selection.
        /// </summary>
        public ICommand SelectedCommand { get; }

        #region ScreenObjectsView Filter

        /// <summary>
        /// Filters the list of screen objects by the filter text.
        /// </summary>
        /// <param name="item">Item to filter.</param>
        /// <returns><c>true</c> to show the item, otherwise <c>false</c>.</returns>
        private bool ScreenObjectsViewFilter(object item)
        {
            // Assumes every item is a non-null IScreenObject once a filter is set; otherwise
            // DisplayName access throws.
            var screenObject = item as IScreenObject;

            if (!string.IsNullOrWhiteSpace(mFilterText))
            {
                if (screenObject.DisplayName.IndexOf(mFilterText, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        public bool ShowSearchIcon { get; }
        public string FilterText 
        { 
            get => mFilterText;
            set
            {
                // Leading spaces are dropped so they do not stop matches; trailing spaces are kept
                // and take part in matching.
                mFilterText = value?.TrimStart();
                OnPropertyChanged(nameof(FilterText));
                FilterTextChanged();
            }
        }

        /// <summary>
        /// Virtual for derived classes that want to do something more when filtering text
        /// </summary>
        protected virtual void FilterTextChanged()
        {
            // An empty filter refreshes immediately; other text waits 250 ms, overriding the 1000
            // ms given at construction.
            if (string.IsNullOrEmpty(FilterText))
            {
                OnFilterDelayTimerExpired();
            }
            else
            {
                mFilterDelayTimer.Start(250);
            }
        }

        private void OnFilterDelayTimerExpired()
        {
            RefreshCollections();
        }

        private void RefreshCollections()
        {
            BaseThreadHelper.RefreshOnUIThread(ScreenObjectsView, true);
        }
             
        protected abstract ConditionLocations Location_FilterReturnPress { get; }
        protected abstract void SelectedCommandExecute(T x);
        protected abstract void FilterReturnPressExecute(string x);

        public ICommand FilterReturnPress { get; }

        public void Dispose()
        {
            mFilterDelayTimer?.Dispose();
            mFilterDelayTimer = null;
        }
    }
}
