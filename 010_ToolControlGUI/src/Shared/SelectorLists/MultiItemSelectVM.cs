/*
 * A selection overlay lays out SelectableScreenObject wrappers in a grid and reports the wrapped
 * objects the user ticks. The wrappers hold the selection flags and survive every filter pass,
 * because each filter builds a new Items collection from the master list. Finish gathers the
 * selected wrappers from that master list. Cancel collects nothing. Both go through the overridden
 * OnFinished, which calls the callback once and then drops it. The help, QR, diagnostics,
 * settings, advance and keyboard commands can never execute.
 */
using Common;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using BaseThreadHelper = ToolControlOperations.BaseThreadHelper;
using GUIStrings = ToolControlSystem.LocalizedText.GUIStrings;
using IScreenObject = ToolControlSystem.Interfaces.IScreenObject;

namespace ToolControlGUI.Shared.SelectorLists
{
    public class MultiItemSelectVM : AbstractOverlayVM, IStandardDeviceOverlay, IStandardDeviceOverlay<object>
    {
        /// <summary>
        /// This is the master list. Items is always rebuilt from it, so a filter can hide wrappers
        /// but never loses them or their IsSelected state.
        /// </summary>
        private List<SelectableScreenObject> mUnfilteredItems;
        private Action<List<IScreenObject>> mCallback;
        private string mFilterText;
        /// <summary>
        /// Setting FilterText calls RequestAction on this object instead of filtering in place; the
        /// constructor supplies FilterTextBoxChangedDelayed as the work to run.
        /// </summary>
        private readonly Delayer mFilterDelayer;
        /// <summary>
        /// Only FinishExecute assigns this, so it stays null until the user finishes and a cancel
        /// before that reports null.
        /// </summary>
        private List<IScreenObject> mSelectedItems;

        public ObservableCollectionRange<SelectableScreenObject> Items { get; protected set; }
        public int NumRows { get; }
        public int NumCols { get; }
        public string UserInstructions { get; }

        public object HeaderContent => null;

        public ICommand HelpCommand { get; }
        public ICommand QrCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand SettingsCommand { get; }

        public ICommand AdvanceCommand { get; }
        public ICommand KeyboardCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand AltCancelCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand ClearAllCommand { get; }

        public bool SupportsSelectAll { get; }
        public bool SupportsAltCancel { get; }

        public SelectionMode ListBoxSelectionMode { get; }

        public string NoItemsToFilter { get; }

        public HorizontalAlignment HorizontalItemTextAlignment { get; }
        public VerticalAlignment VerticalItemTextAlignment { get; }

        public string FilterText
        {
            get
            {
                return this.mFilterText;
            }
            set
            {
                // Skipping unchanged values avoids a needless filter request and a redundant
                // change notification.
                if (this.mFilterText != value)
                {
                    this.mFilterText = value;
                    this.mFilterDelayer.RequestAction();
                    this.OnPropertyChanged("FilterText");
                }
            }
        }

        public bool FilterTextEnabled { get; }

        /// <summary>
        /// Blank or whitespace text restores the full list. Any other text keeps the wrappers whose
        /// name contains it, ignoring case, so "val" keeps "Valve A" and "Intervals". A wrapper
        /// with a null name is excluded. Each pass replaces Items with a new collection on the UI
        /// thread and announces the change, so the bound list picks up the new instance.
        /// </summary>
        private void FilterTextBoxChangedDelayed()
        {
            if (string.IsNullOrWhiteSpace(this.FilterText))
            {
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    this.Items = new ObservableCollectionRange<SelectableScreenObject>(this.mUnfilteredItems);
                    this.OnPropertyChanged("Items");
                });
            }
            else
            {
                // The match is worked out before the switch to the UI thread; ToList fixes the
                // result, so only the finished list crosses over.
                var filtered = this.mUnfilteredItems.Where(item => (item.DisplayName ?? string.Empty).IndexOf(this.FilterText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    this.Items = new ObservableCollectionRange<SelectableScreenObject>(filtered);
                    this.OnPropertyChanged("Items");
                });
            }
        }

        /// <summary>
        /// The alternate cancel button is labelled with both localized strings, joined by a slash.
        /// </summary>
        public string AltCancelText { get; } = $"{GUIStrings.DontKnow}/{GUIStrings.Cancel}";

        public MultiItemSelectVM(IDisplayManagerInfo info, string userPrompt, IEnumerable<SelectableScreenObject> items, Action<List<IScreenObject>> callback,
                                 bool allowCancel = false, bool allowSelectAll = true, bool allowAltCancel = false, int numRows = 3, int numCols = 2,
                                 bool allowMultiSelect = true,
                                 string noItemsToFilterText = null, HorizontalAlignment horizontalItemTextAlignment = HorizontalAlignment.Center,
                                 VerticalAlignment verticalItemTextAlignment = VerticalAlignment.Center,
                                 int inactivityTimeoutSeconds = 0, bool allowSearchBar = false)
            : base(info, inactivityTimeoutSeconds)
        {
            this.NumRows = numRows;
            this.NumCols = numCols;

            this.UserInstructions = userPrompt;
            this.mCallback = callback;
            this.SupportsSelectAll = allowSelectAll;
            // Alternate cancel exists only without select-all: allowAltCancel true with the
            // default allowSelectAll true still gives false.
            this.SupportsAltCancel = allowAltCancel && !this.SupportsSelectAll;
            this.ListBoxSelectionMode = allowMultiSelect ? SelectionMode.Multiple : SelectionMode.Single;
            // When the caller passes no text, the shared localized message is used.
            this.NoItemsToFilter = noItemsToFilterText ?? GUIStrings.NoAvailableItemsToFilter;
            this.HorizontalItemTextAlignment = horizontalItemTextAlignment;
            this.VerticalItemTextAlignment = verticalItemTextAlignment;
            this.FilterTextEnabled = allowSearchBar;

            this.mUnfilteredItems = items.ToList();
            // Filter requests are routed through this delayer rather than run directly from the
            // setter.
            this.mFilterDelayer = new Delayer(FilterTextBoxChangedDelayed, 1000);

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                this.Items = new ObservableCollectionRange<SelectableScreenObject>(this.mUnfilteredItems);
                this.OnPropertyChanged("Items");
            });

            this.FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_FINISH_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => allowMultiSelect && this.FinishCanExecute(),
                ExecuteDelegate = x => this.FinishExecute()
            };

            this.SelectAllCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_SELECT_ALL_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.SelectAllExecute()
            };

            this.ClearAllCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_CLEAR_ALL_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => this.ClearAllExecute()
            };

            this.CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_CANCEL_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => !this.SupportsAltCancel & allowCancel,
                ExecuteDelegate = x => this.CancelExecute()
            };

            this.AltCancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_ALT_CANCEL_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => this.SupportsAltCancel,
                ExecuteDelegate = x => this.CancelExecute()
            };

            this.QrCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_QR_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => false,
                ExecuteDelegate = x =>
                {
                }
            };

            this.HelpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_HELP_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => false,
                ExecuteDelegate = x =>
                {
                }
            };

            this.DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_DIAGNOSTICS_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ =>
                {
                }
            };

            this.SettingsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_SETTINGS_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ =>
                {
                }
            };

            this.AdvanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_ADVANCE_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => false,
                ExecuteDelegate = x =>
                {
                }
            };

            this.KeyboardCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ItemSelectedScreen_ADVANCE_BUTTON, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ =>
                {
                }
            };
        }

        /// <summary>
        /// Only the items currently shown are changed. With filter "pump", select-all ticks just
        /// the pump rows, while hidden selections stay as they are and are still reported at
        /// finish.
        /// </summary>
        private void SelectAllExecute()
        {
            foreach (var obj in this.Items)
            {
                obj.IsSelected = true;
            }
        }

        /// <summary>
        /// Clearing also touches only the visible rows; selections hidden by the filter survive.
        /// </summary>
        private void ClearAllExecute()
        {
            foreach (var obj in this.Items)
            {
                obj.IsSelected = false;
            }
        }

        /// <summary>
        /// mSelectedItems is not filled here, so a cancel hands the callback null rather than an
        /// empty list.
        /// </summary>
        private void CancelExecute()
        {
            this.OnFinished();
        }

        private void FinishExecute()
        {
            // All selected items are reported, including any hidden by the filter at finish time.
            this.mSelectedItems = this.mUnfilteredItems.Where(t => t.IsSelected).Select(t => t.WrappedScreenObject).ToList();
            Log.Write($"User selected {this.mSelectedItems.Count()} items");
            this.OnFinished();
        }

        protected override void OnFinished()
        {
            // The base finish runs first and the callback second. Clearing the callback afterwards
            // means a later OnFinished call reports nothing again.
            base.OnFinished();
            this.mCallback?.Invoke(this.mSelectedItems);
            this.mCallback = null;
        }

        /// <summary>
        /// Subclasses can override this to add their own condition for enabling Finish; here it
        /// always allows it.
        /// </summary>
        protected virtual bool FinishCanExecute()
        {
            return true;
        }
    }
}
