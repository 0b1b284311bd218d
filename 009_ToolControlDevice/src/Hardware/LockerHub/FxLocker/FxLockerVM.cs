/*
 * Builds the view model for a grid view of a locker. Each compartment display becomes an
 * FxLockerItemVM that wraps one of four things: a frame border, a door, a test latch mock or an
 * inert placeholder. Frames are split into groups that can be shown one at a time. The constructor
 * works out the grid size and the groups in one pass over the displays, and shifts each item's X
 * so every group starts at column zero. Door clicks go through SelectDoorCommand, which can clear
 * earlier selections, raises DoorSelectedEvent and moves SelectedItemGroup to the door's group.
 * Callers recolor doors with SetDoorBackgroundBrush or ClearAllBackgroundColors, then call
 * UpdateGroupedButtonSelectors so each group selector shows its doors' colors.
 */
namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    using Common;
    using GuiShared;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media;
    using ToolControlGUI;
    using ToolControlGUI.Shared;
    using ToolControlOperations;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;
    
    public class FxLockerVM : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>Gets or sets if we use single selection mode.</summary>
        public bool IsSingleSelectionMode
        {
            get; set;
        } = true;

        private FxLockerItemGroup mSelectedItemGroup;
        private bool mDisplayGroupSelector;

        /// <summary>The addresses/drawers which cannot be selected/opened</summary>
        protected readonly List<int> mNotSelectableAddresses;

        /// <summary>
        /// Holds every item in display order across all groups; ClearSelectedCommandExecute,
        /// SetDoorBackgroundBrush and ClearAllBackgroundColors search this list, while ItemGroups
        /// holds the same item objects split per frame group.
        /// </summary>
        public List<FxLockerItemVM> Items { get; set; }
        public ObservableCollectionRange<FxLockerItemGroup> ItemGroups { get; set; }

        public FxLockerItemGroup SelectedItemGroup
        {
            get { return mSelectedItemGroup; }
            set
            {
                mSelectedItemGroup = value;
                OnPropertyChanged(nameof(SelectedItemGroup));
            }
        }

        public bool DisplayGroupSelectors
        {
            get { return mDisplayGroupSelector; }
            set
            {
                mDisplayGroupSelector = value;
                OnPropertyChanged(nameof(DisplayGroupSelectors));
            }
        }

        /// <summary>
        /// Raised with the door's address after a door is marked selected; it is not raised for
        /// addresses in mNotSelectableAddresses.
        /// </summary>
        public event Action<int> DoorSelectedEvent;

        /// <summary>The legend to display for the locker.</summary>
        public List<LegendItem> Legend { get; protected set; }
        /// <summary>
        /// The Rows and Columns setters raise no change notice; the constructor raises one for both
        /// at its end.
        /// </summary>
        public int Rows { get; set; }
        public int Columns { get; set; }
        /// <summary>
        /// SelectDoorCommand expects an FxLockerDoor as its parameter and can run only while
        /// SelectionEnabled is true. SelectionEnabled starts false, so ToggleEnableSelectCommand
        /// must run before any door can be picked.
        /// </summary>
        public ICommand SelectDoorCommand { get; }
        public ICommand ToggleEnableSelectCommand { get; }
        public ICommand ClearSelectedCommand { get; }

        public FxLockerVM(IDisplayManagerInfo info, List<CompartmentDisplay> compartmentDisplays, bool createTestMockObjects = false, List<int> notSelectableAddresses = null, List<LegendItem> legendItems = null, int minimumReservedFrameSpace = 0, bool displayGroupSelectors = true)
        {
            // A null list becomes empty, so the Contains checks here and in
            // SelectDoorCommandExecute need no null guard.
            mNotSelectableAddresses = notSelectableAddresses ?? new List<int>(0);
            Legend = legendItems;
            SelectDoorCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FxLocker_SelectDoorCommand, HandlerType.DisplayOverlay, false)
            {
                CanExecuteDelegate = (x) => SelectionEnabled,
                ExecuteDelegate = (x) => { SelectDoorCommandExecute((FxLockerDoor)x); }
            };

            ToggleEnableSelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FxLocker_EnableSelectCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => { ToggleEnableSelectCommandExecute(); }
            };

            ClearSelectedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FxLocker_ClearSelectedCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => { ClearSelectedCommandExecute(); }
            };
            List<FxLockerItemVM> itemList = new List<FxLockerItemVM>();
            List<FxLockerItemGroup> itemGroupList = new List<FxLockerItemGroup>();

            // Reserve one slot for border item, it is always present when we display lockers
            int numberOfGroups = 4;
            int frameCount = compartmentDisplays?.Count(cd => cd.Module.ItemType == FxModuleItemTypes.Frame) ?? 0;

            // With four or fewer frames, all of them land in one group; beyond four, the divisor
            // drops to 3, so no group holds more than three frames.
            if (frameCount > numberOfGroups)
            {
                numberOfGroups--;
            }

            // This result is used as the number of groups, and frameNumberPerGroup gets one slot
            // per group. Example: 7 frames gives ceil(7 / 3) = 3 slots, and 4 frames gives ceil(4
            // / 4) = 1 slot.
            int numberOfFramesInGroup = (int)Math.Ceiling((float)frameCount / numberOfGroups);
            int[] frameNumberPerGroup = new int[numberOfFramesInGroup];

            int frameCountHelper = frameCount;
            int groupPosition = 0;
            // Frames are dealt round-robin over the slots, so the earlier groups get any extra
            // frame: 7 frames over 3 slots gives [3, 2, 2], and 10 frames over 4 slots gives [3,
            // 3, 2, 2].
            while (frameCountHelper-- > 0)
            {
                frameNumberPerGroup[groupPosition++]++;
                if (groupPosition == numberOfFramesInGroup)
                {
                    groupPosition = 0;
                }
            }

            int currentFrameGroup = 0;
            int currentFrameCount = 0;
            int columnOffset = 0;

            List<FxLockerItemVM> currentGroupItems = new List<FxLockerItemVM>();

            if (compartmentDisplays?.Count > 0)
            {
                // Each frame takes 12 columns and the grid is 48 rows tall. The width is sized to
                // the first group, which gets the most frames in the round-robin. It is raised to
                // minimumReservedFrameSpace and capped at 4 frames. Example: [3, 2, 2] with no
                // reserve gives 3 * 12 = 36 columns.
                Rows = 48;
                int columnCount = Math.Min(Math.Max(frameNumberPerGroup[0], minimumReservedFrameSpace), 4);
                Columns = columnCount * 12;

                // One white and one grey brush are shared by every door built here, and
                // FxLockerDoor freezes them when they are assigned.
                SolidColorBrush defaultBackground = new SolidColorBrush(Colors.White);
                SolidColorBrush notSelectableBackground = new SolidColorBrush(Colors.Gray);

                foreach (CompartmentDisplay compartmentDisplay in compartmentDisplays)
                {
                    IFxLockerVmItem fxLockerVmItem;
                    bool isFrameBorder = false;
                    if (compartmentDisplay.Module.ItemType == FxModuleItemTypes.Frame)
                    {
                        fxLockerVmItem = new FxLockerBorderItem();
                        isFrameBorder = true;
                    }
                    else if (compartmentDisplay.Module.ItemType.HasAddressableLatch())
                    {
                        if (createTestMockObjects == true)
                        {
                            // In test mode a LatchMock takes the door's place; its second argument
                            // is true for modules under 9 inches high and at least 18 inches wide.
                            fxLockerVmItem = new LatchMock(info, compartmentDisplay.Module.Height_Inches < 9 && compartmentDisplay.Module.Width_Inches >= 18)
                            {
                                Address = compartmentDisplay.Module.Address,
                            };
                        }
                        else
                        {
                            // The door falls back to the FlexHub_Inventory type when the display
                            // has no compartment, and it is painted grey when its address is
                            // listed as not selectable.
                            fxLockerVmItem = new FxLockerDoor(compartmentDisplay.Module.Address, compartmentDisplay.Compartment?.Type ?? CompartmentTypes.FlexHub_Inventory, null, mNotSelectableAddresses.Contains(compartmentDisplay.Module.Address) ? notSelectableBackground : defaultBackground);
                        }
                    }
                    else
                    {
                        // This is currently functioning as a fall-thru situation, 
                        // so we are going to make a place holder that we cannot interact with. 
                        fxLockerVmItem = new FxLockerPlaceHolder();
                    }

                    fxLockerVmItem.Description = compartmentDisplay.Module.ItemType.Description();

                    // A frame whose number exceeds the current group's quota closes that group and
                    // starts the next one, so that frame and every item after it belong to the new
                    // group. The closed group is titled from columnOffset / 12 + 1. With quotas
                    // [3, 2, 2], the fourth frame closes F1 - F3 and columnOffset moves to 36. The
                    // sixth frame then closes F4 - F5, and the offset becomes 60.
                    if (isFrameBorder)
                    {
                        currentFrameCount++;
                        if (currentFrameCount > frameNumberPerGroup[currentFrameGroup])
                        {
                            itemGroupList.Add(new FxLockerItemGroup(currentGroupItems, columnOffset / 12 + 1, frameNumberPerGroup[currentFrameGroup]));
                            currentFrameCount = 1;
                            columnOffset += 12 * frameNumberPerGroup[currentFrameGroup];

                            currentGroupItems = new List<FxLockerItemVM>();
                            currentFrameGroup++;
                        }
                    }

                    // Each item stores its group's offset, so its X is shifted left by the columns
                    // of all earlier groups.
                    FxLockerItemVM vm = new FxLockerItemVM(compartmentDisplay.Module, fxLockerVmItem, columnOffset);
                    itemList.Add(vm);
                    currentGroupItems.Add(vm);
                }
            }
            else
            {
                // set rows and columns anyway
                Rows = 0;
                Columns = 0;
            }

            // The last group is never closed inside the loop, so it is added here with
            // currentFrameCount as its size; in the [3, 2, 2] example it starts at 60 / 12 + 1 and
            // is titled F6 - F7.
            if (currentGroupItems.Count > 0)
            {
                itemGroupList.Add(new FxLockerItemGroup(currentGroupItems, columnOffset / 12 + 1, currentFrameCount));
            }

            Items = new List<FxLockerItemVM>(itemList);
            // Group selectors show only when the caller allows them and there is more than one
            // group to switch between.
            DisplayGroupSelectors = displayGroupSelectors && itemGroupList.Count > 1;

            // ItemGroups and SelectedItemGroup are assigned inside the delegate passed to
            // ThreadHelper, and the first group, if any, starts out selected.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ItemGroups = new ObservableCollectionRange<FxLockerItemGroup>(itemGroupList);
                SelectedItemGroup = ItemGroups.FirstOrDefault();
            });

            // These notices are needed because the Rows and Columns setters raise none themselves.
            OnPropertyChanged(nameof(Rows));
            OnPropertyChanged(nameof(Columns));
        }

        public void Dispose()
        {
            // Future use
        }

        /// <summary>
        /// Refreshes each group's BackgroundBrushes after door colors change; it does nothing while
        /// group selectors are hidden.
        /// </summary>
        public void UpdateGroupedButtonSelectors()
        {
            if (DisplayGroupSelectors == true)
            {
                foreach(FxLockerItemGroup itemGroup in ItemGroups)
                {
                    itemGroup.UpdateBackground();
                }
            }
        }

        /// <summary>
        /// Logs every click, then ignores addresses that are not selectable. In single selection
        /// mode every other selection is cleared before the door is marked and the event is raised.
        /// </summary>
        private void SelectDoorCommandExecute(FxLockerDoor selected)
        {
            Log.Write($"User input: {selected.Address}");
            if(mNotSelectableAddresses.Contains(selected.Address))
            {
                return;
            }
            if (IsSingleSelectionMode == true)
            {
                ClearSelectedCommandExecute();
            }
            selected.IsSelected = true;
            DoorSelectedEvent?.Invoke(selected.Address);

            // Sets the SelectedItemGroup to always display the item that the user clicked on
            FxLockerItemVM fxLockerItemVM = SelectedItemGroup.Items.FirstOrDefault(i => i.Address == selected.Address && i.Addressable == true);
            // The other groups are searched only when the current group lacks an addressable item
            // with this address; if no group has one, the visible group stays as it is.
            if(fxLockerItemVM == null)
            {
                var groupItem = ItemGroups.FirstOrDefault(ig => ig.Items.Any(i => i.Addressable == true && i.Address == selected.Address));
                if (groupItem != null)
                {
                    SelectedItemGroup = groupItem;
                }
            }
        }

        private bool mSelectionEnabled;
        public bool SelectionEnabled
        {
            get => mSelectionEnabled;
            set
            {
                mSelectionEnabled = value;
                OnPropertyChanged(nameof(SelectionEnabled));
            }
        }

        /// <summary>
        /// Turning selection off also clears every selected item, so no door stays marked while
        /// clicks are blocked.
        /// </summary>
        private void ToggleEnableSelectCommandExecute()
        {
            SelectionEnabled = !SelectionEnabled;
            if (!SelectionEnabled)
            {
                ClearSelectedCommandExecute();
            }
        }

        /// <summary>
        /// Walks the items of every group, not just the visible one; items without a wrapped object
        /// are skipped.
        /// </summary>
        private void ClearSelectedCommandExecute()
        {
            foreach (var item in Items)
            {
                if ((item.WrappedItem?.IsSelected ?? false) == true)
                {
                    item.WrappedItem.IsSelected = false;
                }
            }
        }

        [SuppressMessage("Quality", "CC0091:Use static method", Justification = "<Pending>")]
        public bool SetDoorBackgroundBrush(int address, Brush brush)
        {
            // Returns true only when a door is found and gets a brush different from the one
            // already in place. An unknown address, a non-door item or a repeat of the current
            // brush all return false. Only the first item with the given address is checked.
            bool returnValueDoorFound = false;
            FxLockerDoor fxLockerDoor = Items.FirstOrDefault(item => item.Address == address)?.WrappedItem as FxLockerDoor;
            if (fxLockerDoor != null)
            {
                if (fxLockerDoor is FxLockerDoor d && fxLockerDoor.BackgroundBrush != brush)
                {
                    returnValueDoorFound = true;
                    fxLockerDoor.BackgroundBrush = brush;
                }
            }

            return returnValueDoorFound;
        }

        [SuppressMessage("Quality", "CC0091:Use static method", Justification = "<Pending>")]
        public void ClearAllBackgroundColors()
        {
            // A new white brush is made on each call, so it never matches a door's current brush
            // by reference; each door reached here is reassigned and raises a notice.
            SolidColorBrush defaultBrush = new SolidColorBrush(Colors.White);
            foreach (var item in Items)
            {
                if (item.Addressable && item.WrappedItem != null)
                {
                    SetDoorBackgroundBrush(item.WrappedItem.Address, defaultBrush);
                }
            }
        }

        /// <summary>
        /// Builds a frozen two-color striped brush. The gradient runs from (0,0) to (10,10) in
        /// absolute coordinates, with the first color for the first half and the second color for
        /// the rest. Reflect repeats it mirrored, so the two colors alternate in diagonal bands
        /// across the whole area.
        /// </summary>
        public static Brush GetBrush((Color, Color) colorPair)
        {
            LinearGradientBrush linearBrush = new LinearGradientBrush(
                new GradientStopCollection()
                {
                new GradientStop(colorPair.Item1, 0),
                new GradientStop(colorPair.Item1, .5),
                new GradientStop(colorPair.Item2, .5),
                new GradientStop(colorPair.Item2, 1),
                },
                new System.Windows.Point(0, 0), // StartPoint
                new System.Windows.Point(10, 10) // EndPoint
                )
            {
                MappingMode = BrushMappingMode.Absolute,
                SpreadMethod = GradientSpreadMethod.Reflect
            };
            linearBrush.Freeze();
            return linearBrush;
        }
    }

    /// <summary>
    /// Wraps one module for display and passes its geometry and address straight through; only X is
    /// changed, by ColumnOffset.
    /// </summary>
    public class FxLockerItemVM
    {
        public FxLockerItemVM(FxModuleItem moduleItem, IFxLockerVmItem wrappedItem, int columnOffset = 0)
        {
            ModuleItem = moduleItem;
            WrappedItem = wrappedItem;
            ColumnOffset = columnOffset;
        }

        public FxModuleItem ModuleItem { get; set; }
        public int X
        {
            // Example: a module at X 40 in a group with offset 36 is drawn at column 4 of its
            // group.
            get => ModuleItem.X - ColumnOffset;// Used for normalization
        }
        public int Y
        {
            get => ModuleItem.Y;
        }
        public int Height
        {
            get => ModuleItem.Height;
        }
        public int Width
        {
            get => ModuleItem.Width;
        }
        public int Address
        {
            get => ModuleItem.Address;
        }
        public FxModuleItemTypes ItemType
        {
            get => ModuleItem.ItemType;
        }

        public IFxLockerVmItem WrappedItem { get; }
        /// <summary>
        /// A module address of -1 marks an item with no door, such as a frame border; every other
        /// value counts as addressable.
        /// </summary>
        public bool Addressable { get => Address != -1; }

        // Transforming the locations on X axis, when displaying multiple groups of frames
        public int ColumnOffset { get; }
    }

    public class FxLockerBorderItem : IFxLockerVmItem
    {
        /// <summary>
        /// Plain property that raises no change notice.
        /// </summary>
        public bool IsSelected { get; set; } // Inherited

        // There is always only one collection of borders per FxLocker
        public int Address { get; } = -1;
        public CompartmentTypes CompartmentType { get; set; } = CompartmentTypes.FlexHub_Inventory;
        public string Description { get; set; }
        public FxLockerBorderItem()
        {
        }
    }

    /// <summary>
    /// Clickable door; each setter raises a change notice, so bound views follow changes to
    /// selection, color, text and type.
    /// </summary>
    public class FxLockerDoor : NotifyPropertyChangedBase, IFxLockerVmItem
    {
        public FxLockerDoor(int address, CompartmentTypes compartmentType, string description = null, Brush backgroundBrush = null)
        {
            Address = address;
            Description = description;
            BackgroundBrush = backgroundBrush ?? new SolidColorBrush(Colors.White);
            CompartmentType = compartmentType;
        }

        public int Address { get; }
        private bool mIsSelected;
        private Brush mBackgroundBrush;
        private string mDescription;
        private CompartmentTypes mCompartmentType;

        public bool IsSelected { get => mIsSelected; set { mIsSelected = value; OnPropertyChanged(nameof(IsSelected)); } }
        public Brush BackgroundBrush
        {
            get => mBackgroundBrush;
            set
            {
                // Freezable brushes are frozen before they are stored, which also makes the
                // caller's brush object read-only. The value must not be null, since CanFreeze is
                // read from it.
                if (value.CanFreeze == true)
                {
                    value.Freeze();
                }

                mBackgroundBrush = value;
                OnPropertyChanged(nameof(BackgroundBrush));
            }
        }

        public string Description
        {
            get => mDescription;
            set
            {
                mDescription = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public CompartmentTypes CompartmentType
        {
            get => mCompartmentType;
            set
            {
                mCompartmentType = value;
                OnPropertyChanged(nameof(CompartmentType));
            }
        }
    }

    /// <summary>
    /// Inert cell with a grey default brush; Address stays 0, and IsSelected raises no change
    /// notice.
    /// </summary>
    public class FxLockerPlaceHolder : NotifyPropertyChangedBase, IFxLockerVmItem
    {
        public CompartmentTypes CompartmentType { get; set; } = CompartmentTypes.FlexHub_Inventory;

        public FxLockerPlaceHolder(string description = null, Brush backgroundBrush = null)
        {
            Description = description;
            BackgroundBrush = backgroundBrush ?? new SolidColorBrush(Colors.Gray);
        }

        public int Address { get; }
        public bool IsSelected { get; set; }
        
        private Brush mBackgroundBrush;
        public Brush BackgroundBrush {
            get => mBackgroundBrush;
            set
            {
                if (value.CanFreeze == true)
                {
                    value.Freeze();
                }

                mBackgroundBrush = value;
                OnPropertyChanged(nameof(BackgroundBrush));
            }
        }

        private string mDescription;
        public string Description
        {
            get => mDescription;
            set
            {
                mDescription = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }

    /// <summary>The object used to describe a legend for a locker passed into the FxLockerVM. The text and color should be unique.</summary>
    public class LegendItem : NotifyPropertyChangedBase
    {
        private bool mIsHidden;

        public LegendItem(Brush backgroundBrush, string name, bool isHidden = false)
        {
            // The brush is frozen here as in FxLockerDoor, so the caller's instance can no longer
            // be changed.
            if (backgroundBrush.CanFreeze == true)
            {
                backgroundBrush.Freeze();
            }
            BackgroundBrush = backgroundBrush;
            Name = name;
            IsHidden = isHidden;
        }

        public Brush BackgroundBrush { get; }
        public string Name { get; }
        public bool IsHidden
        {
            get => mIsHidden;
            set
            {
                // The notice is raised only when the value really changes.
                if (value != mIsHidden)
                {
                    mIsHidden = value;
                    OnPropertyChanged(nameof(IsHidden));
                }
            }
        }
    }

    /// <summary>
    /// Holds one page of items for the group selector, along with a title and the distinct door
    /// colors inside it.
    /// </summary>
    public class FxLockerItemGroup: NotifyPropertyChangedBase
    {
        private string mTitle;
        private bool mIsSelected;

        public FxLockerItemGroup(List<FxLockerItemVM> items, int startingFrameNumber, int frameCount)
        {
            Items = new ObservableCollectionRange<FxLockerItemVM>(items);
            UpdateTitleByFrameNumber(startingFrameNumber, frameCount);
        }

        public FxLockerItemGroup(List<FxLockerItemVM> items, string title)
        {
            Items = new ObservableCollectionRange<FxLockerItemVM>(items);
            Title = title;
        }

        /// <summary>
        /// Titles the group by its door address range: with addresses 5, 9 and 12 a completed group
        /// reads "D5 - D12" and an open one "D5 + ". A group with no addressable items reads "xx".
        /// </summary>
        public void UpdateTitleByAddresses(bool isCompleted)
        {
            List<FxLockerItemVM> addressableItems = Items.Where(i => i.Addressable == true).ToList();
            if(addressableItems.Count > 0 )
            {
                if(isCompleted == true)
                {
                    Title = $"D{addressableItems.Min(i => i.Address)} - D{addressableItems.Max(i => i.Address)}";
                }
                else
                {
                    Title = $"D{addressableItems.Min(i => i.Address)} + ";
                }
            }
            else
            {
                Title = "xx";
            }
        }

        /// <summary>
        /// Example: start 4 with count 2 gives "F4 - F5", and count 1 gives "F4"; a zero or
        /// negative value for either gives "???".
        /// </summary>
        public void UpdateTitleByFrameNumber(int startingFrameNumber, int frameCount)
        {
            if(startingFrameNumber > 0 && frameCount > 0)
            {
                if(frameCount == 1)
                {
                    Title = $"F{startingFrameNumber}";
                }
                else
                {
                    Title = $"F{startingFrameNumber} - F{startingFrameNumber - 1 + frameCount}";
                }
            }
            else
            {
                Title = "???";
            }
        }

        public string Title
        {
            get => mTitle;
            set
            {
                mTitle = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public ObservableCollectionRange<FxLockerItemVM> Items { get; set; }
        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        
        /// <summary>
        /// Collects the brushes of this group's doors other than solid white, and gradient brushes
        /// always count. Distinct compares brush instances, so two separate brushes of the same
        /// color both appear.
        /// </summary>
        public void UpdateBackground()
        {
            BackgroundBrushes = Items
                .Select(i => i.WrappedItem as FxLockerDoor)
                .Where(d => d != null && (!(d.BackgroundBrush is SolidColorBrush brush) || brush.Color != Colors.White))
                .Select(fld => fld.BackgroundBrush)
                .Distinct()
                .ToList();
            OnPropertyChanged(nameof(BackgroundBrushes));
        }   
        /// <summary>
        /// Set only by UpdateBackground, so it stays null until that method first runs.
        /// </summary>
        public List<Brush> BackgroundBrushes { get; set; }
    }
}
