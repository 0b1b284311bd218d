/*
 * Lets the user choose the heights of a toolbox's drawers, measured in slots. The choice is either
 * one of two standard layouts (8 or 7 drawers, each summing to 14 slots) or a custom list built
 * drawer by drawer. DrawerSlotHeights holds the layout. After each change, UpdateStatus recomputes
 * the drawer count, the unused slots (TotalNumSlots minus the sum of heights) and validity. Finish
 * is enabled only when the heights exactly fill the total and there is at least one drawer. Finish
 * sends the heights to the callback and Cancel sends null. ToolboxHeightSelectorVM is a secondary
 * overlay that changes the custom total one slot at a time and returns the new total or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GuiShared;
using GuiShared.ViewModels;
using System.Windows.Input;
using Common;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    public class DrawerConfigurationSelectorVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<IEnumerable<int>> mCallback;

        /// <summary>
        /// Both limits are 14. STANDARD decides when the status shows Default and sets the total
        /// for the standard layouts. MAXIMUM caps the height selector.
        /// </summary>
        private const int STANDARD_SLOT_TOTAL_HEIGHT = 14;
        private const int MAXIMUM_SLOT_TOTAL_HEIGHT = 14;
        /// <summary>
        /// Inch heights from the add command become slots by integer division: 6 inches gives 3
        /// slots, and an odd 5 would give 2.
        /// </summary>
        private const int INCHES_PER_SLOT = 2;
        
        private int mTotalNumSlots;

        public int TotalNumSlots
        {
            get { return mTotalNumSlots; }
            private set 
            { 
                mTotalNumSlots = value; 
                OnPropertyChanged("TotalNumSlots");
                // Keeps the status text in step: a total of 14 shows Default, while 11 shows the
                // localized Custom word with 11.
                TotalNumSlotsString = FormatTotalNumSlotsStatusString();
            }
        }

        /// <summary>
        /// Formats a string of the total number of slots :  Custom: 11, or Default, if standard 14 slot height
        /// </summary>
        private string FormatTotalNumSlotsStatusString()
        {
            if (mTotalNumSlots == STANDARD_SLOT_TOTAL_HEIGHT)
            {
                return LocalizedText.GUIStrings.Default;
            }
            else
            {
                return string.Format("{0}: {1}", LocalizedText.GUIStrings.Custom, TotalNumSlots);                
            }
            
        }

        private string mTotalNumSlotsString;

        public string TotalNumSlotsString
        {
            get { return mTotalNumSlotsString; }
            set 
            { 
                mTotalNumSlotsString = value; 
                OnPropertyChanged("TotalNumSlotsString");
            }
        }

        private int mNumDrawers;

        public int NumDrawers
        {
            get { return mNumDrawers; }
            private set 
            { 
                mNumDrawers = value; 
                OnPropertyChanged("NumDrawers");
            }
        }

        private bool mIsCustomConfiguration;

        public bool IsCustomConfiguration
        {
            get { return mIsCustomConfiguration; }
            private set
            {
                mIsCustomConfiguration = value;
                OnPropertyChanged("IsCustomConfiguration");
            }
        }

        private DrawerConfigurationOptions? mSelectedConfigurationOption;

        public DrawerConfigurationOptions? SelectedConfigurationOption
        {
            get { return mSelectedConfigurationOption; }
            set 
            { 
                mSelectedConfigurationOption = value; 
                OnPropertyChanged("SelectedConfigurationOption");
                if (value.HasValue)
                {
                    // The layout update is queued to the UI thread, so DrawerSlotHeights and the
                    // status may change after the setter returns.
                    ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
                    {
                        UpdateSelectedConfigurationOption(value.Value);
                    });
                }
            }
        }

        private bool mIsValidSet;
        public bool IsValidSet
        {
            get { return mIsValidSet; }
            private set { mIsValidSet = value; OnPropertyChanged("IsValidSet"); }
        }

        /// <summary>
        /// Each standard layout fills the full 14 slots: 2+1+1+1+2+2+2+3 across 8 drawers and
        /// 2+1+1+2+2+2+4 across 7 drawers.
        /// </summary>
        private readonly List<int> Standard8ConfigurationHeights = new List<int>() { 2, 1, 1, 1, 2, 2, 2, 3 };
        private readonly List<int> Standard7ConfigurationHeights = new List<int>() { 2, 1, 1, 2, 2, 2, 4 };

        /// <summary>
        /// Inch choices offered for custom drawers. Halved by AddDrawerCommand, they become 1 to 6
        /// slots.
        /// </summary>
        public IEnumerable<int> CustomDrawerHeights { get; } = new List<int>() { 2, 4, 6, 8, 10, 12 };


        public ObservableCollectionRange<int> DrawerSlotHeights { get; } = new ObservableCollectionRange<int>();
        private int mAvailableSlotSpace;
        public int AvailableSlotSpace
        {
            get { return mAvailableSlotSpace; }
            private set { mAvailableSlotSpace = value; OnPropertyChanged("AvailableSlotSpace"); }
        }


        public DrawerConfigurationSelectorVM(IEnumerable<int> currentDrawerConfigSlotHeights, Action<IEnumerable<int>> callback, IDisplayManagerInfo info)
            : base(LocalizedText.GUIStrings.Select + " " + LocalizedText.GUIStrings.DrawerHeights, info)
        {
            // A null list, or any height of zero or less, falls back to a total of 14 with no
            // option selected and no drawers. The set stays invalid until the user picks an
            // option.
            if (currentDrawerConfigSlotHeights == null || currentDrawerConfigSlotHeights.Any(dh => dh <= 0))
            {
                // default configuration 
                TotalNumSlots = STANDARD_SLOT_TOTAL_HEIGHT;
                // A null value queues no layout update, so DrawerSlotHeights stays empty.
                SelectedConfigurationOption = null;
            }
            else if (currentDrawerConfigSlotHeights.SequenceEqual(Standard8ConfigurationHeights))
            {
                // The standard branches leave TotalNumSlots at 0 here; the queued update sets it
                // to 14 when it runs.
                SelectedConfigurationOption = DrawerConfigurationOptions.Standard8Drawer;
            }
            else if (currentDrawerConfigSlotHeights.SequenceEqual(Standard7ConfigurationHeights))
            {
                SelectedConfigurationOption = DrawerConfigurationOptions.Standard7Drawer;
            }
            else
            {
                // a custom : need to push it in
                mSelectedConfigurationOption = DrawerConfigurationOptions.Custom;
                IsCustomConfiguration = true;
                DrawerSlotHeights.AddRange(currentDrawerConfigSlotHeights.ToList());
                // The total is made equal to the given heights, so a loaded custom layout starts
                // valid. For example, {4,4,3} gives a total of 11 with 0 slots left. An empty list
                // also lands here, giving a total of 0 and an invalid set.
                TotalNumSlots = DrawerSlotHeights.Sum();
                OnPropertyChanged("SelectedConfigurationOption");
            }

            mCallback = callback;

            // The command parameter is cast to int, so it must be an inch height given as an int.
            AddDrawerCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                ConditionLocations.Tb_AddADrawerToTheToolBoxConfigurationVMCollection, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = new Predicate<object>(x => AddDrawerCommandCanExecute((int)x)),
                ExecuteDelegate = new Action<object>(x => AddDrawerCommandExecute((int)x))
            };
            RemoveLastDrawerCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                ConditionLocations.Tb_RemoveLastDrawerFromTheToolBoxConfigurationVMCollection, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = new Predicate<object>(x => RemoveLastDrawerCanExecute()),
                ExecuteDelegate = new Action<object>(x => RemoveLastDrawerExecute())
            };
            CustomizeHeightCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                ConditionLocations.Tb_DrawerConfigurationCustomHeightCommandVMCollection, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = new Predicate<object>( x => true),
                ExecuteDelegate = new Action<object>( x => CustomizeHeightCommandExecute() )
            };
            // In the standard branches this can run before the queued update, so the first
            // status may show 0 drawers and an invalid set.
            UpdateStatus();
        }

        public ICommand AddDrawerCommand { get; }
        public ICommand RemoveLastDrawerCommand { get; }
        public ICommand SetTotalSlotHeightCommand { get; }
        public ICommand CustomizeHeightCommand { get; }

        private void UpdateStatus()
        {
            NumDrawers = DrawerSlotHeights.Count();
            // Check if the total drawer slot height used up the max allowed available height (14)
            AvailableSlotSpace = TotalNumSlots - DrawerSlotHeights.Sum();
            // Total slot height 
            IsValidSet = AvailableSlotSpace == 0 && NumDrawers > 0;
        }

        public bool AddDrawerCommandCanExecute(int inchHeight)
        {
            // Example: with 3 slots available, 8 inches makes 4 slots and the command is disabled.
            // Adding is only possible while the Custom option is selected.
            int slotHeight = inchHeight / INCHES_PER_SLOT;
            return slotHeight <= AvailableSlotSpace && SelectedConfigurationOption == DrawerConfigurationOptions.Custom;
        }

        public void AddDrawerCommandExecute(int inchHeight)
        {
            int slotHeight = inchHeight / INCHES_PER_SLOT;
            DrawerSlotHeights.Add(slotHeight);
            UpdateStatus();
        }

        public bool RemoveLastDrawerCanExecute()
        {
            return (NumDrawers > 0 && SelectedConfigurationOption == DrawerConfigurationOptions.Custom);
        }

        public void RemoveLastDrawerExecute()
        {
            // RemoveLastDrawerCanExecute requires at least one drawer, so Count - 1 is a valid
            // index when the command is used.
            DrawerSlotHeights.RemoveAt(DrawerSlotHeights.Count - 1);
            UpdateStatus();
        }


        protected override bool FinishCommandCanExecute()
        {
            return IsValidSet;
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            // Null tells the caller that no configuration was chosen.
            mCallback?.Invoke(null);
        }

        protected override void FinishCommandExecute()
        {
            OnFinished();
            // ToList hands over a new list, so later edits to the observable collection do not
            // reach the caller.
            mCallback?.Invoke(DrawerSlotHeights.ToList());
        }


        private void UpdateSelectedConfigurationOption(DrawerConfigurationOptions option)
        {
            // Runs on the UI thread, queued by the SelectedConfigurationOption setter.
            IsCustomConfiguration = option == DrawerConfigurationOptions.Custom;

            switch (option)
            {
                case DrawerConfigurationOptions.Standard8Drawer:
                    // The standard layouts reset the total to 14, which replaces any custom total
                    // set earlier.
                    TotalNumSlots = STANDARD_SLOT_TOTAL_HEIGHT;
                    DrawerSlotHeights.ClearAndAddRange(Standard8ConfigurationHeights);
                    break;
                case DrawerConfigurationOptions.Standard7Drawer:
                    TotalNumSlots = STANDARD_SLOT_TOTAL_HEIGHT;
                    DrawerSlotHeights.ClearAndAddRange(Standard7ConfigurationHeights);
                    break;
                case DrawerConfigurationOptions.Custom:
                    // Switching to Custom starts with no drawers but keeps the current
                    // TotalNumSlots, so the user fills that total from scratch.
                    DrawerSlotHeights.Clear();
                    break;
                default:
                    // Reached by any enum value not handled here; the exception is raised inside
                    // the queued update and only logged.
                    throw new NotImplementedException(string.Format("DrawerConfigurationOptions {0} notimplemented", option));
            }
            UpdateStatus();
        }

        public void CustomizeHeightCommandExecute()
        {
            // The selector starts at the current total, and its result comes back through
            // OnCustomizeHeightChanged.
            new ToolboxHeightSelectorVM(TotalNumSlots, STANDARD_SLOT_TOTAL_HEIGHT, MAXIMUM_SLOT_TOTAL_HEIGHT, OnCustomizeHeightChanged, Info).Launch();
        }

        private void OnCustomizeHeightChanged(int? newSlotHeight)
        {
            if (newSlotHeight.HasValue)
            {
                Log.Write(string.Format("TotalSlotHeight changed to {0}", newSlotHeight.Value));
                TotalNumSlots = newSlotHeight.Value;

                // Drawers that no longer fit are all removed. Example: heights summing to 14 with
                // a new total of 12 are cleared. If they still fit, they are kept and the spare
                // slots show in AvailableSlotSpace.
                if (DrawerSlotHeights.Sum() > TotalNumSlots)
                {
                    DrawerSlotHeights.Clear();
                }

                UpdateStatus();
            }
            else
            {
                Log.Write("Customize height cancelled");
            }
        }
    }

    /// <summary>
    /// Overlay that adjusts the toolbox total in steps of one slot. Finish returns the chosen total
    /// and Cancel returns null.
    /// </summary>
    public class ToolboxHeightSelectorVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<int?> mCallback;

        private int mSelectedTotalSlotHeight;

        public ToolboxHeightSelectorVM(int currentSlotTotalHeight, int standardSlotTotalHeight, int maxSlotTotalHeight, 
            Action<int?> callback, IDisplayManagerInfo info)
            : base(LocalizedText.GUIStrings.Custom + " " + LocalizedText.GUIStrings.DrawerHeights, info)
        {
            mCallback = callback;

            StandardTotalSlotHeight = standardSlotTotalHeight;
            // The starting value is taken as given and not checked against the range that the
            // commands enforce.
            SelectedTotalSlotHeight = currentSlotTotalHeight;
            MaximumTotalSlotHeight = maxSlotTotalHeight;

            IncreaseCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                ConditionLocations.Tb_ToolboxHeightSelectorVM_CustomTotalSlotHeightCommand, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = new Predicate<object>(x => IncreaseCommandCanExecute()),
                ExecuteDelegate = new Action<object>(x => IncreaseCommandExecute())
            };

            DecreaseCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                ConditionLocations.Tb_ToolboxHeightSelectorVM_StandardHeightCommand, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = new Predicate<object>(x => DecreaseCommandCanExecute()),
                ExecuteDelegate = new Action<object>(x => DecreaseCommandExecute())
            };
        }

        public ICommand IncreaseCommand { get; }
        public ICommand DecreaseCommand { get; }

        public int SelectedTotalSlotHeight
        {
            get { return mSelectedTotalSlotHeight; }
            set 
            { 
                mSelectedTotalSlotHeight = value; 
                OnPropertyChanged("SelectedTotalSlotHeight");
            }
        }

        public int StandardTotalSlotHeight { get; }

        public int MaximumTotalSlotHeight { get; }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }

        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Finish is always enabled, so the current value is returned even if it was never changed.
        /// </summary>
        protected override void FinishCommandExecute()
        {
            OnFinished();
            mCallback?.Invoke(SelectedTotalSlotHeight);
        }


        public bool IncreaseCommandCanExecute()
        {
            // Together with DecreaseCommandCanExecute, this keeps values reached through the
            // buttons between 1 and MaximumTotalSlotHeight.
            return SelectedTotalSlotHeight < MaximumTotalSlotHeight;
        }

        public void IncreaseCommandExecute()
        {
            SelectedTotalSlotHeight = SelectedTotalSlotHeight + 1;
        }

        public bool DecreaseCommandCanExecute()
        {
            return SelectedTotalSlotHeight > 1;
        }

        public void DecreaseCommandExecute()
        {
            SelectedTotalSlotHeight = SelectedTotalSlotHeight - 1;
        }
    }
}
