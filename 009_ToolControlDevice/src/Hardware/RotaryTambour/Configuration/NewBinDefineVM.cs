/*
 * Lets the user split a free-space gap in a rotary tambour column into one or more new bins, kept
 * between that gap's floor and top. The constructor copies the column's other bins and inserts the
 * new bins where the gap was. On rotary tambour hardware it also hooks the tower's door monitor.
 * The floor, height and count commands each test a proposed value against the gap before changing
 * every new bin together, and each change relights the tower LEDs at the new bins' edges. Activate
 * brings the column to the door while the door is closed. Finishing unhooks the door events and
 * passes the new bins, or nulls on cancel, to the callback.
 */
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    /// <summary>
    /// notes about door states
    /// 1. door states send events when they change.
    /// 2. the door can close without an event if there are no new bins to add.  The event is important to know when to acknowledge the door has been opened.
    /// </summary>
    public class NewBinDefineVM : AbstractStandardDeviceOverlayVM, IColumnDisplayIndicatorBinding
    {
        /// <summary>
        /// Height of the first new bin, cut down to the gap's full height when the gap is smaller.
        /// Example: a gap 6 high gives a first bin 6 high.
        /// </summary>
        const int DEFAULT_NEW_BIN_HEIGHT_INCHES = 10;
        readonly AbstractLegendManager mLegendManager;
        /// <summary>
        /// New bins, lowest first. These are the same objects inserted into the list handed to
        /// SelectedColumnDisplay, so the commands move and resize them in place.
        /// </summary>
        readonly List<BinDisplay> mCurrentAddingBins;
        /// <summary>
        /// Top of the gap (its shelf height plus its height). No new bin may end above this value.
        /// </summary>
        readonly int mMaximumBinRange;
        /// <summary>
        /// Floor of the gap. The lowest new bin may not start below this value.
        /// </summary>
        readonly int mMinimumBinRange;
        /// <summary>
        /// Position of the gap in the original column. New bin i goes in at this index plus i, so
        /// the new bins stay together in order.
        /// </summary>
        readonly int mOriginalNewBinInsertIndex;
        readonly IRotaryTambourTower mTowerInterface;
        /// <summary>
        /// Stays null on other hardware, and OnFinished sets it back to null after removing the
        /// handlers.
        /// </summary>
        Operations.OpenAndCloseDoorMonitor mDoorOpenAndCloseMonitor;
        readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Invoked once, from OnFinished.
        /// </summary>
        readonly Action<List<BinDisplay>, ColumnDisplay> mCallback;
        /// <summary>
        /// The gap's size, given to every bin that the count setter appends.
        /// </summary>
        readonly RotaryTambourBinSizes mOriginalBinSize;

        //========================================

        public NewBinDefineVM(
            IDeviceInfo deviceInfo,
            ColumnDisplay currentColumn,
            BinDisplay selectedFreeSpaceBinForAdd,
            bool supportMultipleBinCreate = true,
            Action<List<BinDisplay>, ColumnDisplay> callback = null,
            List<BinDisplay> startingNewBins = null)
            : base(ToolControlSystem.LocalizedText.GUIStrings.SelectNewBinDimensions, deviceInfo)
        {
            // Only a free-space bin can be split. Any other type throws before any state is set.
            if (selectedFreeSpaceBinForAdd.BinType != RotaryTambourBinTypes.FreeSpace)
                throw new ToolControlException(new ConditionInfo(ConditionCodes.SystemProgrammerError, ConditionLocations.NewBinDefineVM, "selected bin should be type of free space"));

            // The tower and door monitor are set only for rotary tambour hardware, so the door
            // events are subscribed further down only when a monitor is present.
            if (deviceInfo.HardwareLayer?.HardwareInterface is RotaryTambourHardware hardware)
            {
                // The gap's DeviceIndex selects which tower is lit and whose door is watched.
                mTowerInterface = hardware.HardwareLayer.RotaryTambourTowers[selectedFreeSpaceBinForAdd.DeviceIndex];
                mDoorOpenAndCloseMonitor = mTowerInterface.DoorController;
            }

            mDeviceInfo = deviceInfo;
            SupportsMultipleBinCreate = supportMultipleBinCreate;
            mCallback = callback;
            mMinimumBinRange = selectedFreeSpaceBinForAdd.ShelfHeight;
            // Example: a gap at shelf 20 that is 30 high gives a floor of 20 and a top of 50.
            mMaximumBinRange = selectedFreeSpaceBinForAdd.ShelfHeight + selectedFreeSpaceBinForAdd.BinHeight;

            // Kept so that bins added later by the count setter match the gap's size.
            mOriginalBinSize = selectedFreeSpaceBinForAdd.BinSize;
            // Middle dividers are shown only when the gap being split is double deep (extra large).
            ShowMiddleDividers = selectedFreeSpaceBinForAdd.BinSize == RotaryTambourBinSizes.ExtraLarge;

            // A double-deep candidate needs a stack address that allows extra large bins and one
            // of the two tested column addresses.
            DoubleDeepCandidate = Database.Validators.WcfCompartmentValidator.RotaryTambourStackAddressSupportsExtraLargeBins(selectedFreeSpaceBinForAdd.StackAddress)
                && (selectedFreeSpaceBinForAdd.ColumnAddress == 5 || selectedFreeSpaceBinForAdd.ColumnAddress == 1);

            mCurrentAddingBins = new List<BinDisplay>();

            int newBinHeight;
            // Example: for the gap from 20 to 50 the range is 30, so the first bin is 10 high. For
            // a gap from 20 to 26 it would be 6 high.
            if ((mMaximumBinRange - mMinimumBinRange) >= DEFAULT_NEW_BIN_HEIGHT_INCHES)
                newBinHeight = DEFAULT_NEW_BIN_HEIGHT_INCHES;
            else
                newBinHeight = (mMaximumBinRange - mMinimumBinRange);

            // The filter matches on shelf height, not on the object, so every bin that shares the
            // gap's shelf height is left out of the copy.
            var allBinDisplays = currentColumn.Bins
                .Where(b => b.ShelfHeight != selectedFreeSpaceBinForAdd.ShelfHeight) /* we don't want to include the FreeSpace bin that we are trying to split */
                .Select(b => new BinDisplay(b.StackAddress, b.ColumnAddress, b.ShelfHeight, b.BinHeight, b.BinType, b.BinSize, b.DeviceIndex, b.BackgroundBrush))  /* create a new BinDisplay instances so we don't mess with the originals. */
                .ToList();

            /* find where current free space is divided */
            mOriginalNewBinInsertIndex = currentColumn.Bins.IndexOf(selectedFreeSpaceBinForAdd);

            // With no starting bins, one default bin is built at the gap's floor. Otherwise the
            // given bins are used as they are, and the controls start from the first of them.
            if (startingNewBins == null || startingNewBins.Count == 0)
            {
                var newBinDisplay = new BinDisplay(
                    selectedFreeSpaceBinForAdd.StackAddress,
                    selectedFreeSpaceBinForAdd.ColumnAddress,
                    selectedFreeSpaceBinForAdd.ShelfHeight,
                    newBinHeight,
                    RotaryTambourBinTypes.NewOrSelected,
                    selectedFreeSpaceBinForAdd.BinSize,
                    selectedFreeSpaceBinForAdd.DeviceIndex,
                    AbstractLegendManager.NewOrSelectedBrush);

                // The gap is already removed from the copy, so inserting at the gap's old index
                // puts the new bin where the gap was.
                allBinDisplays.Insert(mOriginalNewBinInsertIndex, newBinDisplay);

                mCurrentAddingBins.Add(newBinDisplay);
                CurrentBinStart = newBinDisplay.ShelfHeight;
                CurrentBinHeight = newBinDisplay.BinHeight;
                // mCurrentNumBins already starts at 1, so this set changes nothing and adds no
                // second bin.
                CurrentNumBins = 1;
            }
            else
            {
                // Start and height are taken from the first starting bin. The later bins are
                // assumed to follow it in the same spacing, because the commands move them all by
                // the same amounts.
                CurrentBinStart = startingNewBins[0].ShelfHeight;
                CurrentBinHeight = startingNewBins[0].BinHeight;
                // Writing the field skips the setter, so no bins are appended. The field also
                // serves as the insert offset, so the starting bins keep their given order.
                mCurrentNumBins = 0;
                foreach (var currentBin in startingNewBins)
                {
                    mCurrentAddingBins.Add(currentBin);
                    // Each starting bin is inserted after the ones before it, starting at the
                    // gap's old index.
                    allBinDisplays.Insert(mOriginalNewBinInsertIndex + mCurrentNumBins, currentBin);
                    mCurrentNumBins++;
                }
            }

            // The legend is built from the column as it stands after construction.
            mLegendManager = new BinAddLegendManager();
            mLegendManager.UpdateLegendForColumn(allBinDisplays);
            Legend = mLegendManager.Legend;

            SelectedColumnDisplay = new ColumnDisplay(currentColumn.StackAddress, currentColumn.ColumnAddress, currentColumn.DeviceIndex, allBinDisplays);
            // Door events are wired only when a monitor exists. Without one, DoorIsClosed keeps
            // its initial true.
            if (mDoorOpenAndCloseMonitor != null)
            {
                mDoorOpenAndCloseMonitor.DoorStateChangedEvent += OnDoorStateChanged;
                mDoorOpenAndCloseMonitor.HardwareErrorEvent += OnDoorMonitorHardwareError;
                // A door state that is not yet known (null) counts as closed.
                DoorIsClosed = !mDoorOpenAndCloseMonitor.DoorIsOpen.GetValueOrDefault();
            }

            // The starting bins' edges are lit at once, before any command is used.
            UpdateLedLights();


            #region command setup

            // Floor and height commands step by 1 or by 5. Each CanExecute runs the same check
            // that the execute repeats, so a step that would leave the gap is disabled rather than
            // clamped.
            BinFloorUpCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinFloorUpCommand_Execute)
            {
                ExecuteDelegate = o => BinFloorAdjustCommandExecute(+1),
                CanExecuteDelegate = o => BinFloorAdjustCommandCanExecute(+1)
            };

            BinFloorUpBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinFloorUpBigStepCommand_Execute)
            {
                ExecuteDelegate = o => BinFloorAdjustCommandExecute(+5),
                CanExecuteDelegate = o => BinFloorAdjustCommandCanExecute(+5),
            };

            BinFloorDownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinFloorDownCommand_Execute) 
            {
                ExecuteDelegate = o => BinFloorAdjustCommandExecute(-1),
                CanExecuteDelegate = o => BinFloorAdjustCommandCanExecute(-1),
            };

            BinFloorDownBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinFloorDownBigStepCommand_Execute)
            {
                ExecuteDelegate = o => BinFloorAdjustCommandExecute(-5),
                CanExecuteDelegate = o => BinFloorAdjustCommandCanExecute(-5),
            };

            BinHeightUpCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinHeightUpCommand_Execute)
            {
                ExecuteDelegate = o => BinHeightAdjustCommandExecute(+1),
                CanExecuteDelegate = o => BinHeightAdjustCommandCanExecute(+1),
            };

            BinHeightUpBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinHeightUpBigStepCommand_Execute)
            {
                ExecuteDelegate = o => BinHeightAdjustCommandExecute(+5),
                CanExecuteDelegate = o => BinHeightAdjustCommandCanExecute(+5),
            };

            BinHeightDownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinHeightDownCommand_Execute)
            {
                ExecuteDelegate = o => BinHeightAdjustCommandExecute(-1),
                CanExecuteDelegate = o => BinHeightAdjustCommandCanExecute(-1),
            };

            BinHeightDownBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinHeightDownBigStepCommand_Execute)
            {
                ExecuteDelegate = o => BinHeightAdjustCommandExecute(-5),
                CanExecuteDelegate = o => BinHeightAdjustCommandCanExecute(-5),
            };

            // The count commands use the background overlay handler type, unlike the floor and
            // height commands. They are disabled entirely when multiple bin creation is off.
            BinMultipleUpCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinNumBinsUpCommand_Execute, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = o => BinMultipleAdjustCommandExecute(+1),
                CanExecuteDelegate = o => BinMultipleAdjustCommandCanExecute(+1)
            };

            BinMultipleUpBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinNumBinsUpBigStepCommand_Execute, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = o => BinMultipleAdjustCommandExecute(+5),
                CanExecuteDelegate = o => BinMultipleAdjustCommandCanExecute(+5),
            };

            BinMultipleDownCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinNumBinsDownCommand_Execute, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = o => BinMultipleAdjustCommandExecute(-1),
                CanExecuteDelegate = o => BinMultipleAdjustCommandCanExecute(-1),
            };

            BinMultipleDownBigStepCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinNumBinsDownBigStepCommand_Execute, HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = o => BinMultipleAdjustCommandExecute(-5),
                CanExecuteDelegate = o => BinMultipleAdjustCommandCanExecute(-5),
            };

            // Enabled only while DoorIsClosed is true. That property's setter refreshes
            // can-execute on each change, so the button follows the door.
            OpenDoorCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.NewBinOpenDoorCommand_Execute)
            {
                ExecuteDelegate = o => OpenDoorCommandExecute(),
                CanExecuteDelegate = o => DoorIsClosed,
            };
            #endregion
            // Set once from the device info at construction and exposed read-only.
            TestInfo = mDeviceInfo.IdAndTimeStamp();
        }

        /// <summary>
        /// Starts the BinFetcherWrapped to bring the selected column to the door.
        /// </summary>
        public override void Activate()
        {
            if (DoorIsClosed) /* only start the BinFetcherWrapped if the door is closed.  else the BinFetcherWrapped could cause goes into air doors pairing which the Unlock door command doesn't handle.*/
            {
                if (mDeviceInfo.HardwareLayer?.HardwareInterface is RotaryTambourHardware)
                {
                    // Runs only on rotary tambour hardware. The outcome goes to
                    // OnBinFetcherResult, which reports only failures.
                    new BinFetcherWrapped(mDeviceInfo,
                            mTowerInterface.RotaryControlInterface,
                            new BinFetcher.RotaryTambourBin(SelectedColumnDisplay.StackAddress, SelectedColumnDisplay.ColumnAddress, 0, 60),
                            OnBinFetcherResult)
                        .Start();
                }
            }
        }

        public string TestInfo { get; }

        /// <summary>
        /// Just alert the user of a failure.  We don't want to default action back to calling the BinDefine process again or it just
        /// calls the BinFetcherWrapped again.
        /// </summary>
        /// <param name="result"></param>
        void OnBinFetcherResult(ConditionInfo result)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.NewBinVMOnBinFetcherFinished, mDeviceInfo, () =>
            {
                // Success needs no action. Any other condition is shown in an error overlay.
                if (result.Condition != ConditionCodes.Success)
                    new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
            }, null);
        }

        void OnDoorMonitorHardwareError(ConditionInfo info)
        {
            // Hardware errors reported by the door monitor are shown to the user as they arrive.
            new ErrorMessageOverlayVM(info, mDeviceInfo).Launch();
        }

        void OnDoorStateChanged(bool isOpen)
        {
            // Goes through the DoorIsClosed setter, so a repeat of the same state refreshes
            // nothing.
            DoorIsClosed = !isOpen;
        }


        #region command properties

        public ICommand BinFloorUpCommand { get; }

        public ICommand BinFloorDownCommand { get; }

        public ICommand BinFloorUpBigStepCommand { get; }

        public ICommand BinFloorDownBigStepCommand { get; }


        public ICommand BinHeightUpCommand { get; }

        public ICommand BinHeightDownCommand { get; }

        public ICommand BinHeightUpBigStepCommand { get; }

        public ICommand BinHeightDownBigStepCommand { get; }

        public bool SupportsMultipleBinCreate { get; }

        public ICommand BinMultipleUpCommand { get; }

        public ICommand BinMultipleDownCommand { get; }

        public ICommand BinMultipleUpBigStepCommand { get; }

        public ICommand BinMultipleDownBigStepCommand { get; }

        public ICommand OpenDoorCommand { get; }

        #endregion //command properties

        protected override bool FinishCommandCanExecute()
        {
            // Finish is always allowed, and whatever new bins exist at that moment are handed
            // over.
            return true;
        }

        protected override void OnFinished()
        {
            // Removing the handlers and clearing the field stops later door events from reaching
            // this view model.
            base.OnFinished();
            if (mDoorOpenAndCloseMonitor != null)
            {
                mDoorOpenAndCloseMonitor.DoorStateChangedEvent -= OnDoorStateChanged;
                mDoorOpenAndCloseMonitor.HardwareErrorEvent -= OnDoorMonitorHardwareError;
                mDoorOpenAndCloseMonitor = null;
            }

            // On cancel the callback gets null for both arguments. Otherwise it gets the current
            // new bins and the column display that holds them.
            if (FinishType.IsCancelled())
                mCallback?.Invoke(null, null);
            else
                mCallback?.Invoke(mCurrentAddingBins, SelectedColumnDisplay);
        }

        #region bin location

        public ColumnDisplay SelectedColumnDisplay { get; }
        int mCurrentBinStart;
        const int BIN_START_BIG_STEP = 5;

        public int CurrentBinStart
        {
            get => mCurrentBinStart;
            set
            {
                mCurrentBinStart = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Valid when the floor is at or above the gap's floor and the whole stack (height times
        /// count) ends at or below its top. Example: for a gap from 20 to 50 with two bins 10 high,
        /// a start of 30 is valid (30+20=50) but 31 is not.
        /// </summary>
        bool ProposedBinStartIsValid(int binStart) => binStart >= mMinimumBinRange && !(binStart + (CurrentBinHeight * CurrentNumBins) > mMaximumBinRange);

        bool BinFloorAdjustCommandCanExecute(int stepSize) => ProposedBinStartIsValid(CurrentBinStart + stepSize);

        void BinFloorAdjustCommandExecute(int stepSize)
        {
            if (!BinFloorAdjustCommandCanExecute(stepSize))
                return;

            // Every new bin moves by the same step, so the stack keeps its spacing and
            // CurrentBinStart keeps tracking the lowest bin.
            CurrentBinStart = CurrentBinStart + stepSize;

            foreach (var bin in mCurrentAddingBins)
                bin.ShelfHeight += stepSize;

            UpdateLedLights();
        }
        #endregion //bin location

        #region bin height

        int mCurrentBinHeight;
        const int BIN_HEIGHT_BIG_STEP = 5;

        public int CurrentBinHeight
        {
            get => mCurrentBinHeight;
            set
            {
                mCurrentBinHeight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Height must be at least 2, and the whole stack must still fit. Example: three bins from
        /// 20 in a gap up to 50 fit at height 10 (20+30=50) but not at 11.
        /// </summary>
        bool ProposedBinHeightIsValid(int binHeight) => binHeight >= 2 && !(CurrentBinStart + (binHeight * CurrentNumBins) > mMaximumBinRange);

        bool BinHeightAdjustCommandCanExecute(int stepSize) => ProposedBinHeightIsValid(CurrentBinHeight + stepSize);

        void BinHeightAdjustCommandExecute(int stepSize)
        {
            if (!BinHeightAdjustCommandCanExecute(stepSize))
                return;

            CurrentBinHeight = CurrentBinHeight + stepSize;

            // Bin i is raised by i times the step as well as growing by the step, so the bins stay
            // stacked without gaps or overlap. Example: three bins 10 high at 20, 30 and 40, after
            // a step of +1, are 11 high at 20, 31 and 42.
            var sum = 0;
            foreach (var bin in mCurrentAddingBins)
            {
                bin.ShelfHeight = bin.ShelfHeight + sum;
                sum += stepSize;
                bin.BinHeight = bin.BinHeight + stepSize;
            }
            UpdateLedLights();
        }
        #endregion //bin height

        #region number of bins to create

        int mCurrentNumBins = 1;
        const int NUM_BINS_BIG_STEP = 5;

        public int CurrentNumBins
        {
            get => mCurrentNumBins;
            set
            {
                // Only a real change does any work. Bins are appended or removed one at a time at
                // the top of the stack, so a jump of 5 runs the loop five times.
                if (mCurrentNumBins != value)
                {
                    //we are incrementing
                    while (mCurrentNumBins < value)
                    {
                        var lastBinStackAddress = mCurrentAddingBins.Last().StackAddress;
                        var lastBinColumnAddress = mCurrentAddingBins.Last().ColumnAddress;
                        // Each appended bin starts at the top of the current last bin and takes
                        // the current height and the gap's size. Example: a last bin at 30 that is
                        // 10 high gives a new bin at 40.
                        var lastShelfHeight = mCurrentAddingBins.Last().ShelfHeight + mCurrentAddingBins.Last().BinHeight;
                        var lastBinHeight = CurrentBinHeight;
                        var type = RotaryTambourBinTypes.NewOrSelected;
                        var size = mOriginalBinSize;

                        var newBin = new BinDisplay(
                            lastBinStackAddress, 
                            lastBinColumnAddress, 
                            lastShelfHeight,
                            lastBinHeight,
                            type,
                            size,
                            mCurrentAddingBins.Last().DeviceIndex,
                            AbstractLegendManager.NewOrSelectedBrush);

                        mCurrentAddingBins.Add(newBin);
                        // Inserted straight after the previous new bin in the column display's
                        // list, which keeps the new bins together where the gap was.
                        SelectedColumnDisplay.Bins.Insert(mOriginalNewBinInsertIndex + mCurrentNumBins, newBin);
                        mCurrentNumBins++;
                    }

                    //we are decrementing
                    while (mCurrentNumBins > value)
                    {
                        mCurrentAddingBins.RemoveAt(mCurrentAddingBins.Count - 1);
                        // Removes the topmost new bin from the column display at the index where
                        // the increment loop put it.
                        SelectedColumnDisplay.Bins.RemoveAt(mOriginalNewBinInsertIndex + mCurrentNumBins - 1);
                        mCurrentNumBins--;
                    }
                    // Notification and relighting happen once per change, after all bins have been
                    // added or removed.
                    OnPropertyChanged();
                    UpdateLedLights();
                }
            }
        }

        /// <summary>
        /// At least one bin is needed, and the stack must fit. Example: starting at 20 with height
        /// 10 and a top of 50, three bins fit and four do not, so a +5 step from one bin is
        /// disabled.
        /// </summary>
        bool ProposedNumBinsIsValid(int numBins) => numBins > 0 && !(CurrentBinStart + CurrentBinHeight * numBins > mMaximumBinRange);

        /// <summary>
        /// Count changes also require SupportsMultipleBinCreate, so with it off the count stays
        /// where construction left it.
        /// </summary>
        bool BinMultipleAdjustCommandCanExecute(int stepSize) => SupportsMultipleBinCreate && ProposedNumBinsIsValid(CurrentNumBins + stepSize);

        void BinMultipleAdjustCommandExecute(int stepSize)
        {
            if (!BinMultipleAdjustCommandCanExecute(stepSize))
                return;

            // Goes through the setter, which appends or removes the bins and relights the LEDs.
            CurrentNumBins = CurrentNumBins + stepSize;
           
        }

        /// <summary>
        /// light the leds marking the top and bottom of each bin being added
        /// </summary>
        void UpdateLedLights()
        {
            // Nothing is lit when there is no tower, as on non rotary tambour hardware.
            if (mTowerInterface != null)
            {
                List<int> flapLedIndexToOpen = new List<int>();

                foreach (var currentAddingBin in mCurrentAddingBins)
                {
                    // A bin's floor maps to twice its shelf height minus one, but a floor of 0
                    // stays at index 0. Example: shelf 20 gives 39.
                    int tempStart = currentAddingBin.ShelfHeight * 2;
                    if (tempStart != 0)
                        tempStart--;
                    flapLedIndexToOpen.Add(tempStart);

                    // The top maps to twice the bin's top minus one on both branches and is sent
                    // only when the result is below 120. Example: shelf 20, height 10 gives 59. A
                    // top of 60 gives 119, which is still sent, while a top of 61 gives 121, which
                    // is dropped.
                    var tempEnd = (currentAddingBin.ShelfHeight + currentAddingBin.BinHeight) * 2;

                    if (tempEnd == 120)
                        tempEnd--;
                    else
                        tempEnd--;

                    if (tempEnd < 120)
                        flapLedIndexToOpen.Add(tempEnd);
                }
                // The indices for all new bins go out together in one command on every change.
                mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, flapLedIndexToOpen));
            }
        }
        #endregion //number of bins to create

        #region door open state
        /// <summary>
        /// Starts true, so a view model with no door monitor acts as if the door is closed, which
        /// lets Activate proceed.
        /// </summary>
        bool mDoorIsClosed = true;

        public bool DoorIsClosed
        {
            get => mDoorIsClosed;
            set
            {
                if (mDoorIsClosed != value)
                {
                    mDoorIsClosed = value;
                    // Refreshing can-execute here is what enables or disables the open door
                    // command as the door opens and closes.
                    mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        public List<LegendItem> Legend { get; }

        /// <summary>
        /// Exposed for binding. Nothing shown here reads it or sets it.
        /// </summary>
        public BinDisplay SelectedBin { get; set; }

        /// <summary>
        /// Set once in the constructor from whether the gap is extra large, and notifies on each
        /// set.
        /// </summary>
        public bool ShowMiddleDividers
        {
            get => mShowMiddleDividers;
            set
            {
                mShowMiddleDividers = value;
                OnPropertyChanged();
            }
        }

        bool mShowMiddleDividers;

        /// <summary>
        /// Set once in the constructor from the gap's stack and column address, and notifies on
        /// each set.
        /// </summary>
        public bool DoubleDeepCandidate
        {
            get => mDoubleDeepCandidate;
            set
            {
                mDoubleDeepCandidate = value;
                OnPropertyChanged();
            }
        }

        bool mDoubleDeepCandidate;

        /// <summary>
        /// Reached only through OpenDoorCommand, which is enabled while DoorIsClosed is true. The
        /// door change then comes back through OnDoorStateChanged.
        /// </summary>
        void OpenDoorCommandExecute()
        {
            /* call the door open and close monitor to open the door manually rather than going through the tower interface.*/
            mDoorOpenAndCloseMonitor.OpenDoor();
        }
    }
}
