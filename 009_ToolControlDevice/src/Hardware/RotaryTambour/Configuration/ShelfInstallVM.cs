/*
 * Runs a guided shelf and middle-divider install session on one rotary tambour tower. It rotates
 * the tower to a chosen side, opens the door, shows install and remove text for that side, and
 * lights LEDs for either installed shelves or extra-large divider positions. The constructor
 * builds the column displays and derives a middle-divider-only display from column 1. Activate
 * subscribes to the door monitor and either launches a shelf-or-divider prompt or moves straight
 * to the starting column. Each move goes through BinFetcherWrapped and, on success, commits the
 * target, refreshes LEDs and legend, and opens the door. Door-open events unlock the platter,
 * door-close events reset the prompts, and OnFinished unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Database.Validators;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using BinFetcher = ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class ShelfInstallVM : AbstractStandardDeviceOverlayVM, IColumnDisplayIndicatorBinding
    {
        /// <summary>
        /// Members are cast to and from column addresses: the constructor casts mColumnAddress into
        /// this enum, and MoveToColumnTarget sends (int)target as the column to fetch, so the
        /// numbers must match the tower's column addressing. No member has the value 9, so that
        /// address reaches the default branch of the instruction switches, which throws.
        /// </summary>
        private enum ColumnDividerMoveTargets
        {
            Front = 1,
            FrontRight = 2,
            Right = 3,
            BackRight = 4,
            Back = 5,
            BackLeft = 6,
            Left = 7,
            FrontLeft = 8,

            Triangle1 = 10,
            Triangle2 = 11,
            Triangle3 = 12,
            Triangle4 = 13,
            Triangle5 = 14,
            Triangle6 = 15

        }

        /// <summary>
        /// Rebuilt from SelectedColumnDisplay's bins on each UpdateLegend call while extra-large
        /// LEDs are not shown.
        /// </summary>
        private readonly AbstractLegendManager mShelfModeLegendManager;
        /// <summary>
        /// Built once in the constructor from the middle-divider display; stays null when the stack
        /// has no column-1 display.
        /// </summary>
        private readonly AbstractLegendManager mMiddleDividerModeLegendManager;

        /// <summary>
        /// Null when any link in the hardware lookup chain in the constructor is null; Activate and
        /// OnFinished check for that before touching its events.
        /// </summary>
        private readonly OpenAndCloseDoorMonitor mDoorOpenAndCloseMonitor;
        private readonly List<ColumnDisplay> mColumnDisplays;
        /// <summary>
        /// One slot per divider position in column 1, each marked ExtraLarge (divider removed) or
        /// Large (divider installed); null when no column-1 display exists, in which case the
        /// divider LED branch does nothing.
        /// </summary>
        private readonly ColumnDisplay mMiddleDividersOnlyColumnDisplay;
        private readonly IDeviceInfo mDeviceInfo;
        private readonly int mStackAddress;
        private readonly int mColumnAddress;
        private readonly int mDeviceIndex;
        private readonly IRotaryTambourController mTowerController;

        /// <summary>
        /// Changes only after a successful fetch, so it always names the side the tower last
        /// reached, not the one requested.
        /// </summary>
        private ColumnDividerMoveTargets mCurrentColumnTarget;
        /// <summary>
        /// Pending target, held until OnBinFetcherResult confirms the move and copies it into
        /// mCurrentColumnTarget.
        /// </summary>
        private ColumnDividerMoveTargets mCommandedColumnTarget;

        private bool mShelfOnlyMode;
        private string mLedInstructions;
        private ColumnDisplay mSelectedColumnDisplay;
        private string mCurrentLocation;
        private string mCurrentInstallInstructions;
        private string mCurrentRemoveInstructions;
        private string mNextDirections;
        private bool mOpenDoorWasRequested;
        private bool mDoorIsClosed;
        /// <summary>
        /// Starts true, so the constructor's first UpdateLegend call uses the middle-divider
        /// legend; Activate, the prompt result and FinishCommandExecute set it later.
        /// </summary>
        private bool mShowXLargePanelsWithLeds = true;
        public string BackSideInstallInstructions { get; } = GUIStrings.ShelfInstallBackSideInstructions1 + "\n" + GUIStrings.ShelfInstallBackSideInstructions2;
        public string FrontSideInstallInstructions { get; } = GUIStrings.ShelfInstallFrontSideInstructions1 + "\n" + GUIStrings.ShelfInstallFrontSideInstructions2;

        /// <summary>
        /// Shelf-only mode is set in both branches, so the session starts in shelf mode; the toggle
        /// flag decides whether Activate later asks the user to choose.
        /// </summary>
        public ShelfInstallVM(int stackAddress, int columnAddress, int deviceIndex, string userInstructions, IDeviceInfo deviceInfo, List<ColumnDisplay> columnDisplays = null, Action<OverlayFinishTypes> onFinishedCallback = null) : base(userInstructions, deviceInfo, 0, false, 0, false, onFinishedCallback)
        {
            mColumnAddress = columnAddress;
            mStackAddress = stackAddress;
            mDeviceIndex = deviceIndex;
            if (WcfCompartmentValidator.RotaryTambourStackAddressSupportsExtraLargeBins(stackAddress) && mColumnAddress == 1)
            {
                SupportsShelfOnlyToggle = true;
                ShelfOnlyMode = true;
            }
            else
            {
                ShelfOnlyMode = true;
                SupportsShelfOnlyToggle = false;
            }

            mDeviceInfo = deviceInfo;
            // Null-conditional chain: a missing hardware layer or an interface of another type
            // leaves both the controller and the door monitor null.
            var tower = (mDeviceInfo?.HardwareLayer?.HardwareInterface as RotaryTambourHardware)?.HardwareLayer?.RotaryTambourTowers[mDeviceIndex];
            mTowerController = tower?.RotaryControlInterface;
            mDoorOpenAndCloseMonitor = tower?.DoorController;

            ExtraLargeBackgroundBrush = AbstractLegendManager.RemovedMiddleDividerBrush;
            OtherBackgroundBrush = AbstractLegendManager.InstalledMiddleDividerBrush;

            // The starting column address becomes the starting target, which
            // CancelCommandCanExecute later compares against.
            mCurrentColumnTarget = (ColumnDividerMoveTargets)mColumnAddress;

            if (columnDisplays == null)
            {
                // Builds displays from device info when the caller did not pass any.
                mColumnDisplays = ColumnDisplay.RotaryTambourDisplayBuilder(Info, mDeviceIndex, null);
            }
            else
            {
                mColumnDisplays = columnDisplays;
            }

            // Column 1 is the column whose bin sizes describe where middle dividers are removed.
            var dividerDisplay = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mStackAddress && cd.ColumnAddress == 1);

            if (dividerDisplay != null)
            {
                // Example: all bins ExtraLarge gives Removed true and Installed false; a mix gives
                // both true; an empty bin list gives both false, because All over no items is
                // true.
                HasRemovedMiddleWalls = dividerDisplay.Bins.Any(b => b.BinSize == RotaryTambourBinSizes.ExtraLarge);
                HasInstalledMiddleWalls = !dividerDisplay.Bins.All(b => b.BinSize == RotaryTambourBinSizes.ExtraLarge);
                mMiddleDividersOnlyColumnDisplay = ColumnDisplay.ConstructMiddleDividerColumnDisplay(mStackAddress, 1, mDeviceIndex);
                // Each divider slot spans ShelfHeight through ShelfHeight + BinHeight - 1. It is
                // marked removed when either end falls inside a non-LCP extra-large bin's range
                // [ShelfHeight, ShelfHeight + BinHeight). Example: slot 4..6 against an XL bin at
                // 6 with height 5 (6..10): the end 6 is inside, so the slot becomes ExtraLarge.
                foreach (var bin in mMiddleDividersOnlyColumnDisplay.Bins)
                {
                    var dummyBinStart = bin.ShelfHeight;
                    var dummyBinEnd = (bin.ShelfHeight + bin.BinHeight) - 1;
                    if (dividerDisplay.Bins.Any(b => (b.BinType != RotaryTambourBinTypes.Lcp) &&
                                                     (b.BinSize == RotaryTambourBinSizes.ExtraLarge) &&
                                                     ((dummyBinStart >= b.ShelfHeight && dummyBinStart < (b.ShelfHeight + b.BinHeight)) ||
                                                      (dummyBinEnd >= b.ShelfHeight && dummyBinEnd < (b.ShelfHeight + b.BinHeight)))))
                    {
                        bin.BinSize = RotaryTambourBinSizes.ExtraLarge;
                        bin.BackgroundBrush = AbstractLegendManager.RemovedMiddleDividerBrush;
                    }
                    else
                    {
                        bin.BinSize = RotaryTambourBinSizes.Large;
                        bin.BackgroundBrush = AbstractLegendManager.InstalledMiddleDividerBrush;
                    }
                }

                mMiddleDividerModeLegendManager = new MiddleDividersLegendManager();
                // The divider legend is computed here once, from the classified slots.
                mMiddleDividerModeLegendManager.UpdateLegendForColumn(mMiddleDividersOnlyColumnDisplay.Bins.ToList());
            }

            // The column at the starting target is chosen; it is null if no display matches that
            // stack and column.
            SelectedColumnDisplay = ShelfOnlyMode ? mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mStackAddress && cd.ColumnAddress == (int)mCurrentColumnTarget)
                                                  : mMiddleDividersOnlyColumnDisplay;


            mShelfModeLegendManager = new BinAddLegendManager();

            // Mixed text when the column has both installed and removed dividers, otherwise the
            // text for all dividers.
            if (HasInstalledMiddleWalls && HasRemovedMiddleWalls)
            {
                GeneralInstallInstructions = GUIStrings.DividerInstallMixedInstructions;
                GeneralRemoveInstructions = GUIStrings.DividerRemoveMixedInstructions;
            }
            else
            {
                GeneralInstallInstructions = GUIStrings.DividerInstallAllInstructions;
                GeneralRemoveInstructions = GUIStrings.DividerRemoveAllInstructions;
            }

            // Side buttons are enabled only while the door is closed; each move opens the door
            // afterwards, because openDoor defaults to true.
            LeftSideCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourShelfInstallLeftButton)
            {
                CanExecuteDelegate = x => DoorIsClosed,
                ExecuteDelegate = x => MoveToColumnTarget(ColumnDividerMoveTargets.Left)
            };

            RightSideCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourShelfInstallRightButton)
            {
                CanExecuteDelegate = x => DoorIsClosed,
                ExecuteDelegate = x => MoveToColumnTarget(ColumnDividerMoveTargets.Right)
            };

            BackSideCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourShelfInstallBackButton)
            {
                CanExecuteDelegate = x => DoorIsClosed,
                ExecuteDelegate = x => MoveToColumnTarget(ColumnDividerMoveTargets.Back)
            };

            FrontSideCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourShelfInstallFrontButton)
            {
                CanExecuteDelegate = x => DoorIsClosed,
                ExecuteDelegate = x => MoveToColumnTarget(ColumnDividerMoveTargets.Front)
            };

            // The command parameter must be a boxed bool; it chooses between extra-large divider
            // LEDs (true) and shelf LEDs (false).
            SetLedStateCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourShelfInstallSetLedStateButton)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => SetLedStateCommandExecute((bool)x)
            };

            // Leaves shelf mode for divider mode and relights the extra-large positions without
            // moving the tower.
            ExitShelfOnlyModeCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RotaryTambourShelfInstallExitShelfOnlyModeButton)
            {
                CanExecuteDelegate = x => SupportsShelfOnlyToggle,
                ExecuteDelegate = x =>
                {
                    ShelfOnlyMode = false;
                    mShowXLargePanelsWithLeds = true;
                    UpdateUserFeedbackDisplays();
                }
            };

            // Needs mMiddleDividerModeLegendManager while mShowXLargePanelsWithLeds is still true.
            UpdateLegend();

            TestInfo = mDeviceInfo.IdAndTimeStamp();
        }

        public override void Activate()
        {

            if (mDoorOpenAndCloseMonitor != null)
            {
                //subscribe to door open and door closed events
                mDoorOpenAndCloseMonitor.DoorStateChangedEvent += OnDoorStateChanged;
                mDoorOpenAndCloseMonitor.HardwareErrorEvent += OnDoorMonitorHardwareError;
                // An unknown door state (null) is treated as closed, since GetValueOrDefault
                // yields false for "open".
                UpdateDoorClosedState(!mDoorOpenAndCloseMonitor.DoorIsOpen.GetValueOrDefault());
            }

            // When the toggle is supported, divider mode and its LEDs are shown first so the
            // prompt matches what is lit; the tower does not move until OnShelfOrDividerModeResult
            // runs.
            if (SupportsShelfOnlyToggle)
            {
                this.ShelfOnlyMode = false;
                UpdateLedDisplay(true);
                var prompt = new ShelfOrDividerPromptVM(mDeviceInfo,
                                                        mMiddleDividersOnlyColumnDisplay,
                                                        mMiddleDividerModeLegendManager.Legend,
                                                        ExtraLargeBackgroundBrush,
                                                        OtherBackgroundBrush,
                                                        OnShelfOrDividerModeResult);
                prompt.Launch();
            }
            else
            {
                // if in shelf's only mode, columns should not have XLargeBins displayed
                if (ShelfOnlyMode)
                {
                    // Going through the property also rebuilds the legend for the shelf view.
                    ShowXLargePanelsWithLeds = false;
                }
                // The tower can only be moved with the door closed; otherwise the displays are
                // just refreshed and the user must close the door.
                if (DoorIsClosed)
                {
                    MoveToColumnTarget((ColumnDividerMoveTargets)mColumnAddress);
                }
                else
                {
                    UpdateUserFeedbackDisplays();
                }
            }
        }
        public string TestInfo { get; }

        /// <summary>
        /// Null means the prompt was dismissed, so the overlay is cancelled. True selects shelf
        /// mode with shelf LEDs, and false selects divider mode with extra-large LEDs.
        /// </summary>
        private void OnShelfOrDividerModeResult(bool? isShelfOnlyMode)
        {
            if (!isShelfOnlyMode.HasValue)
            {
                CancelCommandExecute();
                return;
            }

            ShelfOnlyMode = isShelfOnlyMode.Value;
            mShowXLargePanelsWithLeds = !isShelfOnlyMode.Value;

            if (DoorIsClosed)
            {
                // ShelfOnlyMode is passed as openDoor, so in divider mode the tower moves but the
                // door stays closed.
                MoveToColumnTarget((ColumnDividerMoveTargets)mColumnAddress, ShelfOnlyMode);
            }
            else
            {
                UpdateUserFeedbackDisplays();
            }
        }

        protected override void OnFinished()
        {
            if (mDoorOpenAndCloseMonitor != null)
            {
                // Unsubscribing before base.OnFinished stops door events from reaching this view
                // model after the overlay ends.
                mDoorOpenAndCloseMonitor.DoorStateChangedEvent -= OnDoorStateChanged;
                mDoorOpenAndCloseMonitor.HardwareErrorEvent -= OnDoorMonitorHardwareError;
            }

            base.OnFinished();
        }

        private void OnDoorMonitorHardwareError(ConditionInfo result)
        {
            new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
            // Clears the pending-open flag so Finish can be enabled again once the door is closed.
            OpenDoorWasRequested = false;
        }

        /// <summary>
        /// An open door triggers a platter unlock command. A close clears the open request and, in
        /// shelf mode only, finishes the overlay through FinishCommand.
        /// </summary>
        private void OnDoorStateChanged(bool isOpen)
        {
            UpdateDoorClosedState(!isOpen);
            if (isOpen)
            {
                UnlockPlatter();
            }
            else
            {
                OpenDoorWasRequested = false;
                if (ShelfOnlyMode)
                {
                    FinishCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// In divider mode, the first Finish switches to shelf mode, turns to Front and opens the
        /// door. Finish in shelf mode, or closing the door in shelf mode, then completes the
        /// overlay.
        /// </summary>
        protected override void FinishCommandExecute()
        {
            if (ShelfOnlyMode)
            {
                base.FinishCommandExecute();
            }
            else
            {
                ShelfOnlyMode = true;
                mShowXLargePanelsWithLeds = false;
                MoveToColumnTarget(ColumnDividerMoveTargets.Front);
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            // Blocks Finish between an open-door request and the next close or door hardware
            // error.
            return DoorIsClosed && OpenDoorWasRequested == false;
        }

        protected override bool CancelCommandCanExecute()
        {
            // Cancel is allowed only while the tower faces the column the session started at.
            return (int)mCurrentColumnTarget == mColumnAddress;
        }
        public bool ShowXLargePanelsWithLeds
        {
            get => mShowXLargePanelsWithLeds;
            // The legend is rebuilt on every set, even when the value is unchanged.
            set
            {
                mShowXLargePanelsWithLeds = value;
                UpdateLegend();
                OnPropertyChanged(nameof(ShowXLargePanelsWithLeds));
            }
        }

        private void SetLedStateCommandExecute(bool showXLargePanels)
        {
            // Acts only on a change, so repeated door closes while extra-large LEDs are already on
            // send no new LED command.
            if (showXLargePanels != mShowXLargePanelsWithLeds)
            {
                ShowXLargePanelsWithLeds = showXLargePanels;
                UpdateUserFeedbackDisplays();
            }
        }

        public bool SupportsShelfOnlyToggle { get; }

        private void UpdateUserFeedbackDisplays()
        {
            UpdateLedDisplay();
            UpdateLegend();
        }
        private void UpdateLedDisplay()
        {
            UpdateLedDisplay(mShowXLargePanelsWithLeds);
        }

        /// <summary>
        /// True lights the extra-large divider slots as (ShelfHeight, BinHeight) pairs. False
        /// lights the installed shelves of the column at the current target. An empty list is still
        /// sent, with text saying nothing needs work.
        /// </summary>
        private void UpdateLedDisplay(bool showRemovedMiddleDividers)
        {
            if (showRemovedMiddleDividers)
            {
                var middleDividers = mMiddleDividersOnlyColumnDisplay;
                if (middleDividers != null)
                {
                    SelectedColumnDisplay = middleDividers;

                    var xLargeBins = middleDividers.Bins.Where(b => b.BinSize == RotaryTambourBinSizes.ExtraLarge).ToList();
                    if (xLargeBins.Count == 0)
                    {
                        LedInstructions = GUIStrings.TambourLedStateNoXlBins;
                    }
                    else
                    {
                        LedInstructions = GUIStrings.TambourLedStateMiddleDividersToRemove;
                    }

                    mTowerController.SendCommandToDevice(new LedsOnCommand(OnLedUpdateResult, xLargeBins.Select(xlb => (xlb.ShelfHeight, xlb.BinHeight)).ToList()));
                }
            }
            else
            {
                // Uses the committed target, not the commanded one, so the LEDs follow the side
                // the tower actually reached.
                var selected = mColumnDisplays.FirstOrDefault(cd => cd.StackAddress == mStackAddress && cd.ColumnAddress == (int)mCurrentColumnTarget);
                if (selected != null)
                {
                    SelectedColumnDisplay = selected;

                    List<int> ledAddresses = selected.GetLedAddressesForInstalledShelves();

                    if (ledAddresses.Count == 0)
                    {
                        LedInstructions = GUIStrings.TambourLedStateNoShelves;
                    }
                    else
                    {
                        LedInstructions = GUIStrings.TambourLedStateShelves;
                    }

                    mTowerController.SendCommandToDevice(new LedsOnCommand(OnLedUpdateResult, ledAddresses));
                }
            }
        }

        /// <summary>
        /// A nonzero condition code is reported as an error overlay; a success result produces no
        /// feedback.
        /// </summary>
        private void OnLedUpdateResult(ConditionCodes result, string info)
        {
            if (result != 0)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.RotaryTambourShelfInstallLedUpdate, info), mDeviceInfo).Launch();
            }
        }

        /// <summary>
        /// Only Front, Back, Left and Right are reachable sides with work steps. The diagonal and
        /// triangle positions get the no-access text, and any other value throws.
        /// </summary>
        private string GetTargetColumnInstallInstructions(ColumnDividerMoveTargets target)
        {
            switch (target)
            {
                case ColumnDividerMoveTargets.Right:
                case ColumnDividerMoveTargets.Left:
                    return GUIStrings.DividerInstallInsertScrews;

                case ColumnDividerMoveTargets.Back:
                    return GUIStrings.DividerInstallInsertDivider + "\n" + GUIStrings.DividerInstallRemoveUnusedShelves;

                case ColumnDividerMoveTargets.Front:
                    return GUIStrings.DividerInstallInsertDivider;

                case ColumnDividerMoveTargets.FrontRight:
                case ColumnDividerMoveTargets.BackRight:
                case ColumnDividerMoveTargets.BackLeft:
                case ColumnDividerMoveTargets.FrontLeft:

                case ColumnDividerMoveTargets.Triangle1:
                case ColumnDividerMoveTargets.Triangle2:
                case ColumnDividerMoveTargets.Triangle3:
                case ColumnDividerMoveTargets.Triangle4:
                case ColumnDividerMoveTargets.Triangle5:
                case ColumnDividerMoveTargets.Triangle6:
                    return GUIStrings.DividerInstallNoAccess;

                default:
                    throw new NotImplementedException(target.ToString());
            }
        }

        /// <summary>
        /// Mirrors the install switch. Back pairs the divider removal step with the back-side shelf
        /// text.
        /// </summary>
        private string GetTargetColumnRemoveInstructions(ColumnDividerMoveTargets target)
        {
            switch (target)
            {
                case ColumnDividerMoveTargets.Right:
                case ColumnDividerMoveTargets.Left:
                    return GUIStrings.DividerRemoveRemoveScrews;

                case ColumnDividerMoveTargets.Back:
                    return GUIStrings.DividerRemoveRemoveDivider + "\n" + GUIStrings.DividerInstallBackSideShelves;

                case ColumnDividerMoveTargets.Front:
                    return GUIStrings.DividerRemoveRemoveDivider;


                case ColumnDividerMoveTargets.FrontRight:
                case ColumnDividerMoveTargets.BackRight:
                case ColumnDividerMoveTargets.BackLeft:
                case ColumnDividerMoveTargets.FrontLeft:

                case ColumnDividerMoveTargets.Triangle1:
                case ColumnDividerMoveTargets.Triangle2:
                case ColumnDividerMoveTargets.Triangle3:
                case ColumnDividerMoveTargets.Triangle4:
                case ColumnDividerMoveTargets.Triangle5:
                case ColumnDividerMoveTargets.Triangle6:
                    return GUIStrings.DividerInstallNoAccess;

                default:
                    throw new NotImplementedException(target.ToString());
            }
        }

        public ICommand LeftSideCommand { get; }
        public ICommand RightSideCommand { get; }
        public ICommand BackSideCommand { get; }
        public ICommand FrontSideCommand { get; }
        public ICommand SetLedStateCommand { get; }
        public ICommand ExitShelfOnlyModeCommand { get; }
        public bool HasInstalledMiddleWalls { get; }
        public bool HasRemovedMiddleWalls { get; }
        public string GeneralInstallInstructions { get; }
        public string GeneralRemoveInstructions { get; }
        public bool ShelfOnlyMode
        {
            get
            {
                return mShelfOnlyMode;
            }
            set
            {
                mShelfOnlyMode = value;
                OnPropertyChanged(nameof(ShelfOnlyMode));
            }
        }
        public string LedInstructions
        {
            get
            {
                return mLedInstructions;
            }
            set
            {
                mLedInstructions = value;
                OnPropertyChanged(nameof(LedInstructions));
            }
        }

        public Brush ExtraLargeBackgroundBrush { get; }

        public Brush OtherBackgroundBrush { get; }

        public ColumnDisplay SelectedColumnDisplay
        {
            get => mSelectedColumnDisplay;
            set
            {
                mSelectedColumnDisplay = value;
                OnPropertyChanged(nameof(SelectedColumnDisplay));
            }
        }

        public BinDisplay SelectedBin { set; get; }

        public bool ShowMiddleDividers => false;

        public string CurrentLocation
        {
            get => mCurrentLocation;
            set
            {
                mCurrentLocation = value;
                OnPropertyChanged(nameof(CurrentLocation));
            }
        }

        public string CurrentInstallInstructions
        {
            get => mCurrentInstallInstructions;
            set
            {
                mCurrentInstallInstructions = value;
                OnPropertyChanged(nameof(CurrentInstallInstructions));
            }
        }

        public string CurrentRemoveInstructions
        {
            get => mCurrentRemoveInstructions;
            set
            {
                mCurrentRemoveInstructions = value;
                OnPropertyChanged(nameof(CurrentRemoveInstructions));
            }
        }

        public string NextDirections
        {
            get => mNextDirections;
            set
            {
                mNextDirections = value;
                OnPropertyChanged(nameof(NextDirections));
            }
        }
        /// <summary>
        /// Acts only on a change and then refreshes every command's CanExecute, so the side buttons
        /// and Finish follow the door state.
        /// </summary>
        public bool DoorIsClosed
        {
            get => mDoorIsClosed;
            set
            {
                if (mDoorIsClosed != value)
                {
                    mDoorIsClosed = value;
                    Info.CommandFactory.RefreshCommandCanExecute();
                    OnPropertyChanged(nameof(DoorIsClosed));
                }
            }
        }
        public bool OpenDoorWasRequested
        {
            get => mOpenDoorWasRequested;
            set
            {
                mOpenDoorWasRequested = value;
                OnPropertyChanged(nameof(OpenDoorWasRequested));
            }
        }
        /// <summary>
        /// Set only by UpdateLegend, which raises the change notification itself.
        /// </summary>
        public List<LegendItem> Legend { get; set; }

        /// <summary>
        /// Fetches the bin at position 0,0 of the target column in this stack to rotate the tower;
        /// the commanded target is stored first so the callback can commit it.
        /// </summary>
        private void MoveToColumnTarget(ColumnDividerMoveTargets target, bool openDoor = true)
        {
            mCommandedColumnTarget = target;
            new BinFetcherWrapped(mDeviceInfo, mTowerController, new BinFetcher.RotaryTambourBin(mStackAddress, (int)target, 0, 0), x => OnBinFetcherResult(x, openDoor)).Start();
        }

        /// <summary>
        /// On success the target is committed, and CurrentLocation shows the enum name, for example
        /// "Current column: Back". The displays are refreshed before the door opens. On failure an
        /// error overlay is shown and the current target stays as it was.
        /// </summary>
        private void OnBinFetcherResult(ConditionInfo result, bool openDoor)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourShelfInstallBinFetcher, mDeviceInfo, () =>
            {
                if (result.Condition == ConditionCodes.Success)
                {
                    mCurrentColumnTarget = mCommandedColumnTarget;
                    CurrentLocation = $"{GUIStrings.CurrentColumn}: {mCurrentColumnTarget}";
                    UpdateUserFeedbackDisplays();
                    if (openDoor == true)
                    {
                        OpenDoor();
                    }
                }
                else
                {
                    new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
                }
            });
        }

        private void OpenDoor()
        {
            // The flag is set before the request so Finish stays disabled until the door closes
            // again.
            OpenDoorWasRequested = true;
            mDoorOpenAndCloseMonitor.OpenDoor();
        }

        /// <summary>
        /// On close, the selection prompt is shown and the extra-large LED view is forced on. On
        /// open, the install and remove text for the current target is shown, with a prompt to
        /// close the door when done.
        /// </summary>
        private void UpdateDoorClosedState(bool isClosed)
        {
            DoorIsClosed = isClosed;
            if (isClosed)
            {
                NextDirections = GUIStrings.SelectOptionPrompt;
                SetLedStateCommandExecute(true);
            }
            else
            {
                CurrentInstallInstructions = GetTargetColumnInstallInstructions(mCurrentColumnTarget);
                CurrentRemoveInstructions = GetTargetColumnRemoveInstructions(mCurrentColumnTarget);
                NextDirections = GUIStrings.DividerInstallCloseDoorWhenComplete;
            }
        }

        private void UnlockPlatter()
        {
            // False requests the platter lock to be released; the result arrives in
            // OnUnlockPlatterResult.
            mTowerController.SendCommandToDevice(new SetPlatterLockCommand(OnUnlockPlatterResult, false));
        }

        private void OnUnlockPlatterResult(ConditionCodes result, string info)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.RotaryTambourShelfInstallUnlockPlatter, mDeviceInfo, () =>
            {
                // Any nonzero code is shown as an error overlay tagged with the unlock location.
                if (result != 0)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(result, ConditionLocations.RotaryTambourShelfInstallUnlockPlatter), mDeviceInfo).Launch();
                }
            });
        }

        /// <summary>
        /// The divider legend is precomputed, while the shelf legend is recalculated from whichever
        /// column display is currently selected.
        /// </summary>
        private void UpdateLegend()
        {
            if (mShowXLargePanelsWithLeds)
            {
                Legend = mMiddleDividerModeLegendManager.Legend;
            }
            else
            {
                mShelfModeLegendManager.UpdateLegendForColumn(SelectedColumnDisplay.Bins.ToList());
                Legend = mShelfModeLegendManager.Legend;
            }

            OnPropertyChanged(nameof(Legend));
        }
    }
}
