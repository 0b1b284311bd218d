/*
 * Drives a bin-browsing overlay for one rotary tambour tower. It holds the tower's column
 * displays, tracks the selected column by index and a selected bin within that column, and pushes
 * those choices to the hardware. Changing the column clears the bin, recomputes the extra-large
 * options and refreshes the legend. When fetch is enabled and the door monitor reports the door
 * closed, it also starts a bin fetch to that column. Changing the bin relights the LEDs when the
 * LED option is on. Edit and add either open editors that reload the columns afterwards or, in
 * picker mode, finish the overlay so OnFinished returns the selection. Virtual members let
 * subclasses add a custom command, a user option, extra-large support and hooks after bin
 * selection or column fetch.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Database;
using Database.DisplayClasses;
using Database.Validators;
using GuiShared;
using GuiShared.ViewModels;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlGUI.Tools.Compartments;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    public class BinNavigationVM : AbstractStandardDeviceOverlayBaseVM, IColumnDisplayIndicatorBinding
    {
        /// <summary>
        /// Falls back to a middle-dividers legend manager when none is passed. It must be set
        /// before any column is selected, because the SelectedColumnDisplay setter calls
        /// UpdateLegend.
        /// </summary>
        private readonly AbstractLegendManager mLegendManager;
        /// <summary>
        /// Built lazily by DisplayCache and then kept for the life of this view model.
        /// </summary>
        private ToolDisplayCache mToolDisplayCache;
        protected readonly IDeviceInfo mDeviceInfo;
        protected readonly IRotaryTambourTower mTowerInterface;
        /// <summary>
        /// A non-null value puts the overlay in picker mode. This also decides whether the finish
        /// command is enabled.
        /// </summary>
        private readonly Action<BinDisplay, ColumnDisplay> mSelectedBinCallback;
        /// <summary>
        /// Shows the tower's columns (or the given ones, in their order), watching the door so a
        /// column is fetched only while it is closed. With a selected-bin callback, edit and add
        /// finish the overlay and hand back the selection instead of opening their editors;
        /// finishedCallback runs when the overlay ends.
        /// </summary>
        public BinNavigationVM(IDeviceInfo info, string title, IRotaryTambourTower tower, Action<object> finishedCallback = null,
            List<ColumnDisplay> columnDisplays = null, Action<BinDisplay, ColumnDisplay> selectedBinCallback = null,
            BinDisplay preselectedBin = null, AbstractLegendManager legendManager = null)
            : base(title, info, enableFinishCommand: selectedBinCallback != null,
                onFinishedCallback: finishType => finishedCallback?.Invoke(null))
        {
            // Fields are set before the commands and column selection below, because the selection
            // setters read the tower, the device info and the legend manager.
            mDeviceInfo = info;
            mTowerInterface = tower;
            mSelectedBinCallback = selectedBinCallback;
            mLegendManager = legendManager ?? new MiddleDividersLegendManager();
            Legend = mLegendManager.Legend;
            DoorOpenRequiresMoveOptionText = GUIStrings.OpenDoorForFitCheck;

            // Edit needs a selected bin. Add only needs a selected column, so BinAddVM can receive
            // a null SelectedBin.
            EditBinCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinNavigationVM_EditBinCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SelectedBin != null,
                ExecuteDelegate = x => EditBinCommandExecute()
            };
            AddBinCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinNavigationVM_AddBinCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SelectedColumnDisplay != null,
                ExecuteDelegate = x => AddBinCommandExecute()
            };
            CustomCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinNavigationVM_CustomCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => CustomCommandCanExecute(),
                ExecuteDelegate = x => CustomCommandExecute()
            };
            // Column navigation is disabled with zero or one column, since wrapping would only
            // land on the same column.
            NextColumnCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinNavigationVM_NextColumnCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ColumnDisplays?.Count > 1,
                ExecuteDelegate = x => NextColumnCommandExecute()
            };
            PreviousColumnCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinNavigationVM_PreviousColumnCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ColumnDisplays?.Count > 1,
                ExecuteDelegate = x => PreviousColumnCommandExecute()
            };
            XlBinHelpCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BinNavigationVM_MenuItem, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => XlBinHelpCommandExecute()
            };

            // Without a rotary control interface there is no door monitor, and DoorIsClosed keeps
            // its default of false.
            if (tower?.RotaryControlInterface != null)
            {
                mDoorMonitor = new OpenAndCloseDoorMonitor(info, tower.RotaryControlInterface);
                mDoorMonitor.DoorStateChangedEvent += OnDoorStateChanged;
                mDoorMonitor.HardwareErrorEvent += OnDoorMonitorHardwareError;
                // Seeds the closed state once from the monitor. Later changes arrive through
                // OnDoorStateChanged.
                DoorIsClosed = mDoorMonitor.DoorIsOpen == false;
            }

            if (columnDisplays != null)
            {
                ColumnDisplays = columnDisplays;
            }
            else
            {
                LoadTambourBins();
            }
            // Backgrounds are painted for the given columns as well as the loaded ones, before the
            // first column is selected.
            PaintColumnDisplayBackgrounds();

            // Opens on the column of the preselected bin when there is one, otherwise on the first.
            int preselectedColumnIndex = preselectedBin == null ? -1
                : ColumnDisplays.FindIndex(cd => cd.StackAddress == preselectedBin.StackAddress && cd.ColumnAddress == preselectedBin.ColumnAddress);
            // FindIndex returns -1 when the preselected bin's stack and column match no display.
            // Math.Max turns that into 0, so the first column is used. A match at index 7 stays 7.
            mSelectedColumnDisplayIndex = Math.Max(0, preselectedColumnIndex);
            // With an empty list nothing is selected and SelectedColumnDisplay stays null.
            if (ColumnDisplays.Count > 0)
            {
                SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
            }
        }


        /// <summary>
        /// Reapplies the bin-selection action, such as the LED state, for whatever bin is already
        /// selected each time the overlay is activated.
        /// </summary>
        public override void Activate()
        {
            BinSelectedAction(SelectedBin);
            base.Activate();
        }

        private ToolDisplayCache DisplayCache
        {
            // The connection is opened only to construct the cache and is disposed right after.
            // Later reads use the cached object.
            get
            {
                if (mToolDisplayCache == null)
                {
                    using (DbConnection sqlConnection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                    {
                        sqlConnection.Open();
                        mToolDisplayCache = new ToolDisplayCache(sqlConnection, mDeviceInfo.UserDefinedFieldCache);
                    }
                }
                return mToolDisplayCache;
            }
        }

        public string TestInfo { get; set; }
        /// <summary>
        /// Called on every column change, so TestInfo carries the device id and timestamp of the
        /// latest switch.
        /// </summary>
        private void UpdateTestInfo()
        {
            TestInfo = mDeviceInfo.IdAndTimeStamp(true);
            OnPropertyChanged("TestInfo");
        }

        


        /// <summary>
        /// The legend is rebuilt from the bins of the column currently shown, which may be the
        /// extra-large substitute.
        /// </summary>
        private void UpdateLegend()
        {
            mLegendManager.UpdateLegendForColumn(SelectedColumnDisplay.Bins.ToList());
        }
        /// <summary>
        /// Unsubscribes from the door monitor and drops it first. After this, MoveToSelectedColumn
        /// cannot fetch, and door events no longer reach this instance.
        /// </summary>
        protected override void OnFinished()
        {
            if(mDoorMonitor != null)
            {
                mDoorMonitor.DoorStateChangedEvent -= OnDoorStateChanged;
                mDoorMonitor.HardwareErrorEvent -= OnDoorMonitorHardwareError;
                mDoorMonitor = null;
            }

            base.OnFinished();
            // Picker mode hands back the current bin and column. After a cancel the bin is null,
            // because CancelCommandExecute clears it first.
            if (mSelectedBinCallback != null)
            {
                mSelectedBinCallback?.Invoke(SelectedBin, SelectedColumnDisplay);
            }
        }
        protected override void CancelCommandExecute()
        {
            // Clearing the bin also runs BinSelectedAction with null, which switches the LEDs off
            // when the LED option is on.
            SelectedBin = null;
            base.CancelCommandExecute();
        }
        public List<ColumnDisplay> ColumnDisplays { get; private set; }

        private bool mEnableFetchForSelectedColumn;
        public bool EnableFetchForSelectedColumn
        {
            get { return mEnableFetchForSelectedColumn; }
            set
            {
                // Only a change from off to on starts a fetch of the current column. Turning it
                // off sends nothing to the hardware.
                if (mEnableFetchForSelectedColumn != value)
                {
                    mEnableFetchForSelectedColumn = value;
                    if(mEnableFetchForSelectedColumn)
                    {
                        MoveToSelectedColumn();
                    }
                    OnPropertyChanged(nameof(EnableFetchForSelectedColumn));
                }
            }
        }

        private bool mEnableLedOnForSelectedBin;
        public bool EnableLedOnForSelectedBin
        {
            get { return mEnableLedOnForSelectedBin; }
            set
            {
                if (mEnableLedOnForSelectedBin != value)
                {
                    mEnableLedOnForSelectedBin = value;

                    // Switching the option off sends an explicit LEDs-off command. Switching it on
                    // lights the selected bin, or sends LEDs off if there is none.
                    if(!mEnableLedOnForSelectedBin)
                    {
                        if (mTowerInterface?.RotaryControlInterface != null)
                        {
                            mTowerInterface?.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand(null));
                        }
                    }

                    if(mEnableLedOnForSelectedBin)
                    {
                        LedLightSelectedBin();
                    }
                    OnPropertyChanged(nameof(EnableLedOnForSelectedBin));
                }
            }
        }
        private ColumnDisplay mSelectedColumnDisplay;
        /// <summary>
        /// Index into ColumnDisplays kept by the constructor and the next and previous commands.
        /// The SelectedColumnDisplay setter does not update it, so it still points at the real
        /// column while an extra-large substitute is shown.
        /// </summary>
        protected int mSelectedColumnDisplayIndex;
        public ColumnDisplay SelectedColumnDisplay
        {
            get { return mSelectedColumnDisplay; }
            set
            {
                if (mSelectedColumnDisplay != value)
                {
                    // Runs before the new column is stored and before any hardware move.
                    UpdateTestInfo();
                    mSelectedColumnDisplay = value;
                    // The fetch uses the column passed in, before it may be swapped for the
                    // extra-large display below.
                    MoveToSelectedColumn();

                    if (mSelectedColumnDisplay != null)
                    {
                        // Without subclass support, or for a stack the validator rejects, both
                        // extra-large flags are cleared. Column address 1 gets the option and the
                        // info. Column address 5 gets only the info. Any other column gets
                        // neither.
                        if(SupportsShowExtraLargeOption && WcfCompartmentValidator.RotaryTambourStackAddressSupportsExtraLargeBins(mSelectedColumnDisplay.StackAddress))
                        {
                            ShowExtraLargeAsOption = mSelectedColumnDisplay.ColumnAddress == 1;
                            ShowExtraLargeInfo = ShowExtraLargeAsOption || mSelectedColumnDisplay.ColumnAddress == 5;
                        }
                        else
                        {
                            ShowExtraLargeAsOption = false;
                            ShowExtraLargeInfo = false;
                        }

                        if (ShowExtraLargeAsOption)
                        {
                            // The extra-large display combines this column with column 5 of the
                            // same stack. It is built once and reused until a column without the
                            // option is selected.
                            if (mExtraLargeColumnDisplay == null)
                            {
                                mExtraLargeColumnDisplay = ColumnDisplay.ConstructAvailableXlSpaceColumnDisplay(mSelectedColumnDisplay, ColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mSelectedColumnDisplay.StackAddress && cd.ColumnAddress == 5));
                            }

                            // When the extra-large view is active, the stored column is replaced
                            // by the combined display, and middle dividers are turned on.
                            if (ShowAvailableExtraLargeBins)
                            {
                                mSelectedColumnDisplay = mExtraLargeColumnDisplay;
                                ShowMiddleDividers = true;
                            }
                        }
                        else
                        {
                            // Leaving an option column discards the cached combined display, so it
                            // is rebuilt from current data next time.
                            mExtraLargeColumnDisplay = null;
                            ShowMiddleDividers = false;
                        }
                    }

                    // Every column change clears the bin selection, which also updates the LEDs
                    // through BinSelectedAction.
                    SelectedBin = null;
                    OnPropertyChanged(nameof(SelectedColumnDisplay));
                    UpdateLegend();
                }
            }
        }

        private bool mShowAvailableExtraLargeBins;
        public bool ShowAvailableExtraLargeBins
        {
            get { return mShowAvailableExtraLargeBins; }
            set
            {
                // There is no equality check, so every assignment reselects a column and raises
                // notifications. True shows the cached combined display. False returns to
                // ColumnDisplays at the stored index.
                mShowAvailableExtraLargeBins = value;
                if (mShowAvailableExtraLargeBins)
                {
                    SelectedColumnDisplay = mExtraLargeColumnDisplay;
                }
                else
                {
                    SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
                }

                ShowMiddleDividers = mShowAvailableExtraLargeBins; //Show middle dividers if we are showing available XL bins
                OnPropertyChanged(nameof(ShowAvailableExtraLargeBins));
                OnPropertyChanged(nameof(ShowMiddleDividers));
            }
        }

        private bool mShowMiddleDividers;
        public bool ShowMiddleDividers
        {
            get { return mShowMiddleDividers; }
            set
            {
                mShowMiddleDividers = value;
                OnPropertyChanged(nameof(ShowMiddleDividers));
            }
        }



        private bool mShowExtraLargeAsOption;
        public bool ShowExtraLargeAsOption
        {
            get { return mShowExtraLargeAsOption; }
            set
            {
                mShowExtraLargeAsOption = value;
                OnPropertyChanged(nameof(ShowExtraLargeAsOption));
            }
        }

        private bool mShowExtraLargeInfo;
        public bool ShowExtraLargeInfo
        {
            get { return mShowExtraLargeInfo; }
            set
            {
                mShowExtraLargeInfo = value;
                OnPropertyChanged(nameof(ShowExtraLargeInfo));
            }
        }

        private ColumnDisplay mExtraLargeColumnDisplay;
        private BinDisplay mSelectedBin;
        public BinDisplay SelectedBin
        {
            get { return mSelectedBin; }
            set
            {
                if (mSelectedBin != value)
                {
                    mSelectedBin = value;
                    OnPropertyChanged(nameof(SelectedBin));
                    BinSelectedAction(mSelectedBin);
                }

            }
        }
        /// <summary>
        /// LEDs are driven from the selected bin's shelf height and bin height. With no bin
        /// selected, they are turned off. Nothing is sent while the LED option is off.
        /// </summary>
        private void LedLightSelectedBin()
        {
            if (mTowerInterface != null && EnableLedOnForSelectedBin)
            {
                if (mSelectedBin != null)
                {
                    mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, mSelectedBin.ShelfHeight, mSelectedBin.BinHeight));
                }
                else
                {
                    mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand(null));
                }
            }
        }



        protected OpenAndCloseDoorMonitor mDoorMonitor;
        /// <summary>
        /// All three conditions must hold, and the door must be reported closed. Otherwise the
        /// request is dropped and not retried, until the column or the fetch option changes again.
        /// </summary>
        private void MoveToSelectedColumn()
        {
            if (mTowerInterface != null && mSelectedColumnDisplay != null && EnableFetchForSelectedColumn)
            {
                if (mDoorMonitor.DoorIsOpen == false)
                {
                    new BinFetcherWrapped(mDeviceInfo, mTowerInterface.RotaryControlInterface, new BinFetcher.RotaryTambourBin(mSelectedColumnDisplay.StackAddress, mSelectedColumnDisplay.ColumnAddress, 0, 60), OnMoveToSelectedColumnResult).Start();
                }
            }
        }

        /// <summary>
        /// Runs the result handling inside the shared exception display handler. Success calls the
        /// ColumnFetchCompletedAction hook, and any other condition shows an error overlay.
        /// </summary>
        protected virtual void OnMoveToSelectedColumnResult(ConditionInfo result)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DisplayColumnNavigation, mDeviceInfo, () =>
            {
                if (result.Condition == ConditionCodes.Success)
                {
                    ColumnFetchCompletedAction();
                }
                else
                {
                    new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
                }

            });
        }

        public ICommand EditBinCommand { get; }
        private void EditBinCommandExecute()
        {
            if (mSelectedBinCallback != null)
            {
                FinishCommandExecute();
            }
            else
            {
                // Outside picker mode, the compartment editor opens on the selected bin's
                // compartment number. The columns are reloaded once it completes.
                new CompartmentEditProcessVM(mDeviceInfo, DisplayCache, x => RefreshColumnDisplays(), SelectedBin.GetCompartmentNumber()).Start();
            }
        }

        

        public ICommand CustomCommand { get; }

        public ICommand XlBinHelpCommand { get; }
        private void XlBinHelpCommandExecute()
        {
            new MessageOverlayVM("to do", mDeviceInfo).Launch();
        }

        private void OnDoorMonitorHardwareError(ConditionInfo info)
        {
            new ErrorMessageOverlayVM(info, mDeviceInfo).Launch();
        }
        /// <summary>
        /// Door events only update DoorIsClosed. They do not trigger a fetch.
        /// </summary>
        private void OnDoorStateChanged(bool isOpen)
        {
            DoorIsClosed = !isOpen;
        }

        private bool mDoorIsClosed;
        public bool DoorIsClosed
        {
            get { return mDoorIsClosed; }
            set
            {
                // A change refreshes the can-execute state of all commands through the command
                // factory, so door-dependent buttons update.
                if (mDoorIsClosed != value)
                {
                    mDoorIsClosed = value;
                    mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
                    OnPropertyChanged(nameof(DoorIsClosed));
                }
            }
        }


        public ICommand AddBinCommand { get; }

        private void AddBinCommandExecute()
        {
            if (mSelectedBinCallback != null)
            {
                FinishCommandExecute();
            }
            else
            {
                // The add editor receives the current bin, column and tower, and reloads the
                // columns when it completes.
                new BinAddVM(mDeviceInfo, SelectedBin, SelectedColumnDisplay, mTowerInterface, x => RefreshColumnDisplays()).Start();
            }
        }
        public ICommand NextColumnCommand { get; }
        private void NextColumnCommandExecute()
        {
            // Wraps around. With 4 columns, Next from index 3 goes to 0.
            if (mSelectedColumnDisplayIndex == ColumnDisplays.Count - 1)
            {
                mSelectedColumnDisplayIndex = 0;
            }
            else
            {
                mSelectedColumnDisplayIndex++;
            }
            SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
        }

        public ICommand PreviousColumnCommand { get; }
        public List<LegendItem> Legend { get; }
        private void PreviousColumnCommandExecute()
        {
            // Wraps around. With 4 columns, Previous from index 0 goes to 3.
            if (mSelectedColumnDisplayIndex == 0)
            {
                mSelectedColumnDisplayIndex = ColumnDisplays.Count - 1;
            }
            else
            {
                mSelectedColumnDisplayIndex--;
            }
            SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
        }


        private void LoadTambourBins()
        {
            LockerHubToolListVM manager = mDeviceInfo.HardwareLayer?.ToolListManager as LockerHubToolListVM;
            // Columns come from the tool list manager's inventory, filtered by this tower's
            // DeviceIndex.
            ColumnDisplays = ColumnDisplay.RotaryTambourDisplayBuilder(Info, mTowerInterface.DeviceIndex, manager.ToolInventory.ToList());
        }

        /// <summary>
        /// Reloads and repaints the columns, then reselects the column at the stored index so the
        /// view shows the reloaded bins.
        /// </summary>
        private void RefreshColumnDisplays()
        {
            LoadTambourBins();
            PaintColumnDisplayBackgrounds();
            SelectedColumnDisplay = ColumnDisplays[mSelectedColumnDisplayIndex];
        }

        private void PaintColumnDisplayBackgrounds()
        {
            // Reserved bins get the reserved brush, free-space bins get the free-space brush, and
            // every other bin type gets the inventory brush.
            foreach (ColumnDisplay columnDisplay in ColumnDisplays)
            {
                foreach (BinDisplay bin in columnDisplay.Bins)
                {
                    if (bin.BinType == RotaryTambourBinTypes.Reserved)
                    {
                        bin.BackgroundBrush = AbstractLegendManager.ReservedSpaceBrush;
                    }
                    else if (bin.BinType == RotaryTambourBinTypes.FreeSpace)
                    {
                        bin.BackgroundBrush = AbstractLegendManager.FreeSpaceBrush;
                    }
                    else
                    {
                        bin.BackgroundBrush = AbstractLegendManager.InventorySpaceBrush;
                    }
                }
            }
        }
        /// <summary>
        /// Static form of the same painting, for callers that build column displays outside this
        /// view model.
        /// </summary>
        public static void PaintColumnDisplayBackgrounds(IEnumerable<ColumnDisplay> columnDisplays)
        {
            foreach (ColumnDisplay columnDisplay in columnDisplays)
            {
                foreach (BinDisplay bin in columnDisplay.Bins)
                {
                    if (bin.BinType == RotaryTambourBinTypes.Reserved)
                    {
                        bin.BackgroundBrush = AbstractLegendManager.ReservedSpaceBrush;
                    }
                    else if (bin.BinType == RotaryTambourBinTypes.FreeSpace)
                    {
                        bin.BackgroundBrush = AbstractLegendManager.FreeSpaceBrush;
                    }
                    else
                    {
                        bin.BackgroundBrush = AbstractLegendManager.InventorySpaceBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Hook run on every bin change and on Activate. The default only updates the LEDs.
        /// </summary>
        protected virtual void BinSelectedAction(BinDisplay selectedBin)
        {
            LedLightSelectedBin();
        }

        /// <summary>
        /// Hook run after a successful column fetch. It does nothing by default.
        /// </summary>
        protected virtual void ColumnFetchCompletedAction()
        {
        }

        public virtual bool CustomCommandIsVisible { get; }
        public virtual string CustomActionButtonText { get; }
        public string DoorOpenRequiresMoveOptionText { get; }
        /// <summary>
        /// Disabled unless a subclass overrides it.
        /// </summary>
        protected virtual bool CustomCommandCanExecute() { return false; }
        protected virtual void CustomCommandExecute() { }
        public virtual bool SupportsCommands { get { return true; } }
        public virtual bool SupportsShowExtraLargeOption { get { return false; } }
        public virtual bool ShowUserOption1 { get { return false; } }
        private bool mUserOption1IsEnabled;
        public bool UserOption1IsEnabled
        {
            get { return mUserOption1IsEnabled; }
            // Every assignment runs the OnUserOption1Changed hook before notifying, even when the
            // value is unchanged.
            set
            {
                mUserOption1IsEnabled = value;
                OnUserOption1Changed();
                OnPropertyChanged(nameof(UserOption1IsEnabled));
            }
        }
        public virtual string UserOption1DisplayText { get { return ""; } }
        protected virtual void OnUserOption1Changed() { }

        public virtual bool ShowLedOption
        {
            get { return true; }
        }
        public virtual bool ShowMoveToSelectedOption { get { return true; } }
    }
}
