/*
 * View model for the tool inventory search overlay: it wraps the supplied tools in a collection
 * view built on the UI thread, whose filter combines a subclass pre-filter, the user's selectable
 * filters, the grid's column filters and free text, and sorts by condition, primary grid data and
 * description. Typed filter text refreshes the view through a delayer, while filter-manager
 * changes refresh it directly. Choosing a tool makes it the view's current item and opens a
 * session overlay over the same view; cancel and finish both end the overlay. Subclasses customise
 * it through virtual hooks for setup, pre-filtering, filter candidates, finish and status editing.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.DisplayClasses;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolSearchVM : AbstractOverlayVM, IStandardDeviceOverlay, IStandardDeviceOverlay<object>, IFilterTextToolbar
    {
        CollectionViewSource mFilteredViewSource;
        readonly Delayer mFilterDelayer;
        string mFilterText;

        public FilterManager UserFilterManager { get; }
        public ICommand CancelCommand { get; }
        public ICommand EditInstanceCommand { get; }
        public string UserInstructions { get; }
        public bool SelectModeActive { get; }
        public object HeaderContent => null;
        public ToolGridDeviceFilteredColumns ToolGrid { get; }
        public ICommand FinishCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand QrCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand AdvanceCommand { get; }
        public ICommand KeyboardCommand { get; }
        public WcfEmployee SessionEmployee { get; set; }

        public ToolSearchVM(ICollection<ToolDisplay> tools, IDisplayManagerInfo info, Filters.FilterInventoryPreActivateModes mode, int? initialEmployeeId, WcfEmployee sessionEmployee, bool selectModeActive = false, string userInstructions = null)
            : base(info)
        {
            SessionEmployee = sessionEmployee;
            // Called mid-construction: ToolGrid, the filter manager and the commands are still
            // null here, and a subclass's own constructor body has not yet run; only
            // SessionEmployee and base-class state are set.
            Setup();
            SelectModeActive = selectModeActive;
            UserInstructions = userInstructions ?? GUIStrings.Inventory;

            ToolGrid = new ToolGridDeviceFilteredColumns(info);

            // Typed text requests a refresh through this Delayer, built with a delay argument of
            // 1000, instead of refreshing the view directly in the setter.
            mFilterDelayer = new Delayer(() => { BaseThreadHelper.RefreshOnUIThread(ToolGrid.FilteredView); }, 1000);
            UserFilterManager = new FilterManager(info
                                                , () => { BaseThreadHelper.RefreshOnUIThread(ToolGrid.FilteredView); }
                                                , ConditionLocations.ScanInventoryFilters
                                                , selectModeActive);

            // A CollectionViewSource's view belongs to the thread that creates it, so it is built
            // on the UI thread; the filter lambda reads UserFilterManager and ToolGrid, which is
            // why both are assigned before this block.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mFilteredViewSource = new CollectionViewSource { Source = tools };
                ToolGrid.FilteredView = mFilteredViewSource.View;
                // && evaluates left to right and stops at the first false, so the text search runs
                // only for items every other filter accepted.
                ToolGrid.FilteredView.Filter = x => PreFilter(x) && UserFilterManager.CombinedFilters(x) && ToolGrid.FilterPredicate(x) && FilterTextSearch(x);
                // Sorts by ConditionSort, then PrimaryGridData, then ToolDescriptionString, all
                // ascending; later keys only break ties in earlier ones, and each is a property
                // name looked up on the items.
                ToolGrid.FilteredView.SortDescriptions.Add(new SortDescription("ConditionSort", ListSortDirection.Ascending));
                ToolGrid.FilteredView.SortDescriptions.Add(new SortDescription("PrimaryGridData", ListSortDirection.Ascending));
                ToolGrid.FilteredView.SortDescriptions.Add(new SortDescription("ToolDescriptionString", ListSortDirection.Ascending));
            });
            // Must follow the assignment of UserFilterManager because the candidates are built
            // with it; the virtual GetAvailableFilters lets subclasses change the list.
            UserFilterManager.SetAvailableFilters(GetAvailableFilters(mode, initialEmployeeId));

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScanInventoryCancel, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = _ => CancelCommandExecute()
            };
            EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScanInventoryEditInstance, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = x => EditInstanceCommandExecute(x)
            };
            // Its CanExecute comes from the virtual EditInstanceStatusCommandCanExecute, which is
            // false here, so the command stays disabled unless a subclass enables and implements
            // it.
            EditInstanceStatusCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinConfirmation, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => EditInstanceStatusCommandCanExecute,
                ExecuteDelegate = x => EditInstanceStatusCommandExecute(x)
            };

            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScanInventoryFinish, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => FinishCommandCanExecute(),
                ExecuteDelegate = _ => FinishCommandExecute()
            };
            // This and the next five commands can never execute in this class and have empty
            // actions.
            QrCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.QrScanMenu, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ => {}
            };
            HelpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayScanHelp, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ => { }
            };
            DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayTechDeviceMenu, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ => { }
            };
            SettingsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayTechMenu, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ => { }
            };
            AdvanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScanInventoryAdvance, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ => { }
            };
            KeyboardCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Keyboard, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = _ => false,
                ExecuteDelegate = _ => { }
            };
        }

        protected virtual void Setup()
        {
        }

        /// <summary>
        /// The mode decides which candidate gets a true flag; for example, mode IssuedTools with
        /// initialEmployeeId 7 passes false to the issued filter and 7 to the issued-employee
        /// filter, while with a null id the issued filter gets true.
        /// </summary>
        protected virtual List<Filters.AbstractFilterCandidate> GetAvailableFilters(Filters.FilterInventoryPreActivateModes mode, int? initialEmployeeId) => new List<Filters.AbstractFilterCandidate>
        {
            new Filters.ToolDisplayAlertsFilter(UserFilterManager, Info, mode == Filters.FilterInventoryPreActivateModes.Alerts),
            new Filters.ToolDisplayIssuedFilter(UserFilterManager, Info, mode == Filters.FilterInventoryPreActivateModes.IssuedTools && initialEmployeeId == null),
            new Filters.ToolDisplayIssuedEmployeeFilter(UserFilterManager, Info, initialEmployeeId),
            new Filters.ToolDisplayManagedOutOfBoxFilter(UserFilterManager, Info, mode == Filters.FilterInventoryPreActivateModes.ManagedOutOfBox),
            new Filters.ToolDisplayStatusFilter(UserFilterManager, Info, null, mode == Filters.FilterInventoryPreActivateModes.NeedsVerifyOrConfirm, mode == Filters.FilterInventoryPreActivateModes.ShowAllToolStatuses)
        };

        /// <summary>
        /// Ignores anything that is not a ToolDisplay; otherwise it makes the item current first,
        /// because the edit overlay is given the view rather than the item.
        /// </summary>
        void EditInstanceCommandExecute(object selectedItem)
        {
            if (selectedItem is ToolDisplay)
            {
                ThreadHelper.MoveCurrentToOnUIThread(ToolGrid.FilteredView, selectedItem);
                LaunchEditInstanceOverlay();
            }
        }

        protected virtual void LaunchEditInstanceOverlay() { new SessionToolOverlayVM(Info, SessionEmployee, ToolGrid.FilteredView, false, true).Launch(); }

        public ICommand EditInstanceStatusCommand { get; }
        protected virtual bool EditInstanceStatusCommandCanExecute => false;

        protected virtual void EditInstanceStatusCommandExecute(object selectedItem) {}

        void CancelCommandExecute() => OnFinished();

        /// <summary>
        /// Items that are not IToolDisplay always pass the text filter; matching, including a null
        /// or empty FilterText, is left to ContainsText.
        /// </summary>
        protected bool FilterTextSearch(object item)
        {
            if (item is IToolDisplay tint)
            {
                return tint.ContainsText(FilterText);
            }

            return true;
        }

        protected virtual bool PreFilter(object item) => true;

        /// <summary>
        /// Finish is enabled only in select mode unless a subclass overrides this.
        /// </summary>
        protected virtual bool FinishCommandCanExecute() => SelectModeActive;

        protected virtual void FinishCommandExecute() => OnFinished();

        #region user entry filter

        /// <summary>
        /// Free-text filtering is offered only when the display type reports a large display.
        /// </summary>
        public bool FilterTextEnabled => Info.GuiType.DisplayIsLarge();
        public string FilterText
        {
            get => mFilterText;
            set
            {
                // Skipping equal values avoids a needless delayed refresh and change notification;
                // the refresh is requested before PropertyChanged is raised.
                if (mFilterText != value)
                {
                    mFilterText = value;
                    mFilterDelayer.RequestAction();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The filter drop-down is always hidden in this class.
        /// </summary>
        public bool ShowFilterDropDown => false;

        public List<string> FilterDropDownChoices { get; }
        public int SelectedFilterChoiceIndex { get; set; }

        #endregion user entry filter
    }
}
