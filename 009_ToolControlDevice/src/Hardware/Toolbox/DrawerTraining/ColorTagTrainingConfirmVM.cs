using Common;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlGUI;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Tools;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// View model that walks the user through each detected color tag change one at a time, records
    /// an accept or reject choice per item, then confirms a summary before handing the list back
    /// through the callback.
    /// </summary>
    public class ColorTagTrainingConfirmVM: AbstractStandardDeviceOverlayVM
    {
        #region Fields

        /// <summary>
        /// Receives the same list instance that was passed in, with UserSelectedOption filled in
        /// for each item; only invoked after the user confirms the summary.
        /// </summary>
        private readonly Action<List<ColorTagChangeInfo>> mCallback;
        private readonly int mDrawerNumber;
        private readonly ToolDisplayCache mToolDisplayCache;
        /// <summary>
        /// Items are edited in place; the caller's list is mutated as the user picks options.
        /// </summary>
        private readonly List<ColorTagChangeInfo> mChangeList;

        /// <summary>
        /// One-based index into mChangeList, so the current item is always
        /// mChangeList[mCurrentItemNumber - 1].
        /// </summary>
        private int mCurrentItemNumber;

        private string mStepSummaryString;
        private string mItemChangeString;
        private int mTotalItems;
        private bool mShowLocateImage;
        private int? mSelectedItemColorTag;
        private int? mSelectedItemPreviousColorTag;

        #endregion // Fields
        #region Properties

        /// <summary>
        /// Gets the ROI to be displayed for the current ROI if the tool is removed.
        /// </summary>
        public ObservableCollectionRange<WcfRoi> RoiCollection { get; } = new ObservableCollectionRange<WcfRoi>();

        /// <summary>
        /// Gets list of options user can select to resolve unmatched tag change
        /// </summary>
        public List<ColorTagTrainingUserOption> UserOptionsList { get; }

        /// <summary>
        /// Gets or sets current item number (1 - n)
        /// </summary>
        public int CurrentItemNumber
        {
            get
            {
                return mCurrentItemNumber;
            }
            // Moving past the last item opens the summary prompt instead of advancing, so the
            // value stays on the last item and the user can cancel and keep reviewing.
            set
            {
                // Check for next/finish
                if (value > TotalItems)
                {
                    ShowUserConfirmPrompt();
                    return;
                }

                // Values below 1 are ignored, which keeps the one-based index valid for list
                // access.
                if (value >= 1)
                {
                    mCurrentItemNumber = value;
                    SetupSelectedItem();
                    OnPropertyChanged(nameof(CurrentItemNumber));
                }
            }
        }
        /// <summary>
        /// Any option other than the two accept values counts as declined, including NotSelected, e.g.
        /// 5 changes with 3 accepted gives "Accept 3" and "Decline 2" lines.
        /// </summary>
        private void ShowUserConfirmPrompt()
        {
            // Count accepted cases
            var acceptCount = mChangeList.Count(
                c => ((c.UserSelectedOption == ColorTagChangeUserOptions.AcceptChangeNewTool) || (c.UserSelectedOption == ColorTagChangeUserOptions.AcceptChangeToExistingTool)));
            // Count declined cases
            var declineCount = mChangeList.Count - acceptCount;

            // A line is only added when its count is above zero, so a summary with nothing
            // accepted shows only the decline line.
            var acceptString = acceptCount  > 0 ? String.Format("\n{0} {1} {2}", GUIStrings.Accept, acceptCount, GUIStrings.ColorTagChanges) : string.Empty;
            var declineString = declineCount > 0 ? String.Format("\n{0} {1} {2}", GUIStrings.Decline, declineCount, GUIStrings.ColorTagChanges) : string.Empty;

            var message = GUIStrings.ToolSummary + ":" + acceptString + declineString;

            Log.Write($"Prompting user to confirm {acceptCount} accepted changes and {declineCount} declined color tag changes");

            var messagaeVm = new DialogOverlayVM(message, Info, OnUserFinishedResponse, GUIStrings.Confirm, GUIStrings.Cancel);
            messagaeVm.Launch();
        }

        /// <summary>
        /// Cancel does nothing, leaving the user on the last item with all choices kept.
        /// </summary>
        private void OnUserFinishedResponse(bool isFinished)
        {
            if (isFinished)
            {
                // The overlay is finished before the callback runs, so the callback sees the list
                // after this screen is closed.
                OnFinished();
                mCallback?.Invoke(mChangeList);
            }
        }

        /// <summary>
        /// Gets or sets the user message displayed under the window title bar.
        /// </summary>
        public string StepSummaryString
        {
            get
            {
                return mStepSummaryString;
            }
            set
            {
                mStepSummaryString = value;
                OnPropertyChanged(nameof(StepSummaryString));
            }
        }

        /// <summary>
        /// Gets or sets the description of the tag change detected for the current item.
        /// </summary>
        public string ItemChangeString
        {
            get
            {
                return mItemChangeString;
            }
            set
            {
                mItemChangeString = value;
                OnPropertyChanged(nameof(ItemChangeString));
            }
        }

        /// <summary>
        /// Gets how many step numbers there are total
        /// </summary>
        public int TotalItems
        {
            get
            {
                return mTotalItems;
            }
            set
            {
                mTotalItems = value;
                OnPropertyChanged(nameof(TotalItems));
            }
        }

        /// <summary>
        /// Gets the card display for the current tool
        /// </summary>
        public ToolIdCardVM IdCard { get; }

        /// <summary>
        /// Gets or sets whether to show the drawer ROI and snapshot (for removed slots)
        /// </summary>
        public bool ShowLocateImage
        {
            get
            {
                return mShowLocateImage;
            }
            set
            {
                mShowLocateImage = value;
                OnPropertyChanged(nameof(ShowLocateImage));
            }
        }

        /// <summary>
        /// Gets the drawer image for the current drawer
        /// </summary>
        public ImageSource DrawerImageSource { get; }

        /// <summary>
        /// selected item new tag value
        /// </summary>
        public int? SelectedItemColorTag
        {
            get
            {
                return mSelectedItemColorTag;
            }
            set
            {
                mSelectedItemColorTag = value;
                OnPropertyChanged(nameof(SelectedItemColorTag));
            }
        }

        /// <summary>
        /// selected item previous tag value
        /// </summary>
        public int? SelectedItemPreviousColorTag
        {
            get
            {
                return mSelectedItemPreviousColorTag;
            }
            set
            {
                mSelectedItemPreviousColorTag = value;
                OnPropertyChanged(nameof(SelectedItemPreviousColorTag));
            }
        }
        #endregion // Properties
        #region Commands

        public ICommand NavigateForwardCommand { get; }
        
        public ICommand NavigateBackCommand { get; }

        public ICommand SelectOptionCommand { get; }

        public ICommand LocateToolCommand { get; }

        #endregion // Commands
        #region Constructors

        /// <summary>
        /// The tag change list must not be empty: setting CurrentItemNumber to 1 indexes the first
        /// item, and with zero items it would jump straight to the summary prompt instead.
        /// </summary>
        public ColorTagTrainingConfirmVM(int drawerNumber, List<ColorTagChangeInfo> tagChangeList, ToolDisplayCache toolDisplayCache, IDeviceInfo info, Action<List<ColorTagChangeInfo>> callback) : base(string.Empty, info)
        {
            mCallback = callback;
            mChangeList = tagChangeList;
            mDrawerNumber = drawerNumber;
            mToolDisplayCache = toolDisplayCache;

            IdCard = new ToolIdCardVM(info);

            // TotalItems must be set before CurrentItemNumber, because the setter compares against
            // it and SetupSelectedItem shows it in the summary text.
            TotalItems = tagChangeList.Count;

            DrawerImageSource = new TrainedDrawerImageGetter(drawerNumber, info.Device.SerialNumber, null).ImageSource;

            // Option order matters: SetupOptionTextForItem writes descriptions by index 0 to 3 in
            // exactly this order.
            UserOptionsList = new List<ColorTagTrainingUserOption>()
            {
                new ColorTagTrainingUserOption(ColorTagChangeUserOptions.AcceptChangeToExistingTool),
                new ColorTagTrainingUserOption(ColorTagChangeUserOptions.AcceptChangeNewTool),
                new ColorTagTrainingUserOption(ColorTagChangeUserOptions.RejectChangeIncorrectValue),
                new ColorTagTrainingUserOption(ColorTagChangeUserOptions.RejectChangeToolMissing),
            };

            // Sets up the first item's card, tags, options and ROI before the view binds.
            CurrentItemNumber = 1;

            // Back
            NavigateBackCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ColorTagTrainingConfirmVmNavigateBackError, HandlerType.DisplayOverlay) {
                CanExecuteDelegate = (x) => NavigateBackCommandCanExecute(),
                ExecuteDelegate = (x) => NavigateBackCommandExecute()
            };

            // Next
            NavigateForwardCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ColorTagTrainingConfirmVmNavigateForwardError, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => NavigateForwardCommandCanExecute(),
                ExecuteDelegate = (x) => NavigateForwardCommandExecute()
            };

            // Locate current tool
            LocateToolCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ColorTagTrainingConfirmVmLocateToolError, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => LocateToolCommandExecute()
            };

            // User selected option
            SelectOptionCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ColorTagTrainingConfirmVmSelectOptionError, HandlerType.DisplayOverlay, false)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => SelectOptionCommandExecute((ColorTagChangeUserOptions)x)
            };
        }

        #endregion // Constructors
        #region Methods

        /// <summary>
        /// Builds the comma-separated line for the ID card in the order customer ID, serial, user
        /// field 1, user field 2, skipping empty values; a user field also needs a configured
        /// title, e.g. "CID: 12, User01Title: A".
        /// </summary>
        private string GetCurrentItemCustomInfo(WcfTool tool)
        {
            var customInfo = new List<string>();

            // ID Card Order would be:
            // 1. Tool Type (We are not doing this here)
            // 2. Customer ID
            // 3. Serial Number
            // 4. Tool User Field 01
            // 5. Tool User Field 02

            if (!String.IsNullOrEmpty(tool.CustomerID))
            {
                customInfo.Add($"{GUIStrings.CustomerIdAbbreviation}: {tool.CustomerID}");
            }

            if (!String.IsNullOrEmpty(tool.SerialNumber))
            {
                customInfo.Add($"{GUIStrings.SerialNumberAbbreviation}: {tool.SerialNumber}");
            }

            if (!String.IsNullOrEmpty(mToolDisplayCache.UserDefinedFieldTitle01) && !String.IsNullOrEmpty(tool.User01))
            {
                customInfo.Add($"{mToolDisplayCache.UserDefinedFieldTitle01}: {tool.User01}");
            }

            if (!String.IsNullOrEmpty(mToolDisplayCache.UserDefinedFieldTitle02) && !String.IsNullOrEmpty(tool.User02))
            {
                customInfo.Add($"{mToolDisplayCache.UserDefinedFieldTitle02}: {tool.User02}");
            }

            return string.Join(", ", customInfo);
        }

        /// <summary>
        /// Depends on mCurrentItemNumber already being set; it refreshes every bound value for the
        /// new item, including the single ROI shown for its pocket.
        /// </summary>
        private void SetupSelectedItem()
        {
            var item = mChangeList[mCurrentItemNumber - 1];

            IdCard.ChangeSelection(item.MasterTool, GetCurrentItemCustomInfo(item.ToolInfo));
            SelectedItemColorTag = item.TagIs;
            SelectedItemPreviousColorTag = item.TagWas;
            SetupOptionTextForItem(item);

            RoiCollection.ClearAndAddRange(new List<WcfRoi> { item.PocketRoi });

            StepSummaryString = $"{GUIStrings.Drawer} {mDrawerNumber} {GUIStrings.ColorIdTag} changes ({CurrentItemNumber} / {TotalItems})";
        }

        /// <summary>
        /// Setup the selectable options and descriptions
        /// </summary>
        private void SetupOptionTextForItem(ColorTagChangeInfo item)
        {
            // Only the first matching flag is used; an item with none of TagRemoved, TagAdded or
            // TagUpdated keeps the previous item's texts.
            if (item.TagRemoved)
            {
                ItemChangeString = $"Existing tag value not detected";
                UserOptionsList[0].Description = $"Tag was removed from tool";
                // A removed tag with a swap candidate still offers the new-tool option, but
                // SelectOptionCommandExecute refuses it with a message.
                if (item.HasSwapCandidate)
                {
                    UserOptionsList[1].Description = $"Swapped old tool, new tool is not tagged";
                }
                else
                {
                    UserOptionsList[1].Description = string.Empty;
                }
                UserOptionsList[2].Description = $"Didn't detect the correct tag, ignore changes";
                UserOptionsList[3].Description = $"Tagged tool not available for training.  Ignore changes";
            }
            else if (item.TagAdded)
            {
                ItemChangeString = $"New tag detected";
                if (item.HasSwapCandidate)
                {
                    UserOptionsList[0].Description = string.Empty;
                    UserOptionsList[1].Description = $"Swapped old tool with new tagged tool";
                }
                else
                {
                    UserOptionsList[0].Description = $"Added tag to tool";
                    UserOptionsList[1].Description = string.Empty;
                }
                UserOptionsList[2].Description = $"Ignore changes (wrong value or tool missing)";
                UserOptionsList[3].Description = string.Empty;
            }
            else if (item.TagUpdated)
            {
                ItemChangeString = $"Tag change detected";
                if (item.HasSwapCandidate)
                {
                    UserOptionsList[0].Description = string.Empty;
                    UserOptionsList[1].Description = $"Swapped old tool with new tagged tool";
                }
                else
                {
                    UserOptionsList[0].Description = $"Tag was replaced on tool";
                    UserOptionsList[1].Description = string.Empty;
                }
                UserOptionsList[2].Description = $"Didn't detect the correct tag, ignore changes";
                UserOptionsList[3].Description = $"Tagged tool not available for training.  Ignore changes";
            }

            // Restores the checkmark from the item's saved choice when navigating back to it.
            foreach (var userOption in UserOptionsList)
            {
                // if proposal matches current selected option, show checkbox enabled
                userOption.IsCurrentlySelected = (userOption.OptionValue == item.UserSelectedOption);
            }
        }

        private bool NavigateBackCommandCanExecute()
        {
            return mCurrentItemNumber > 1;
        }

        private void NavigateBackCommandExecute()
        {
            CurrentItemNumber--;
        }

        /// <summary>
        /// Next stays disabled until the current item has a choice other than NotSelected, so the
        /// summary can only be reached with every item answered.
        /// </summary>
        private bool NavigateForwardCommandCanExecute()
        {
            return mChangeList[mCurrentItemNumber - 1].UserSelectedOption != ColorTagChangeUserOptions.NotSelected;
        }

        private void NavigateForwardCommandExecute()
        {
            CurrentItemNumber++;
        }

        private void SelectOptionCommandExecute(ColorTagChangeUserOptions optionSelected)
        {
            Log.Write($"User input: {optionSelected}");

            // This rule is enforced here as well as in the option text, because a removed tag with
            // a swap still shows option 1 as available.
            var item = mChangeList[mCurrentItemNumber - 1];

            // Can't accept a swap to a new tool when the tag was removed, the new tool must be tagged
            if (optionSelected == ColorTagChangeUserOptions.AcceptChangeNewTool &&
                item.HasSwapCandidate == true && 
                item.TagRemoved == true)
            {
                var messageVm = new MessageOverlayVM(GUIStrings.ColorTagSwapRequiresTaggedNewTool, Info);
                messageVm.Launch();
                return;
            }

            // The choice is stored on the shared list item, so going back and forward keeps it.
            item.UserSelectedOption = optionSelected;
            
            foreach (var userOption in UserOptionsList)
            {
                // if clicked upon, show enabled checkbox
                userOption.IsCurrentlySelected = (userOption.OptionValue == optionSelected);
            }
        }

        /// <summary>
        /// Toggles the drawer image and ROI for the current item on and off.
        /// </summary>
        private void LocateToolCommandExecute()
        {
            ShowLocateImage = !ShowLocateImage;
        }
        #endregion // Methods
    }

    /// <summary>
    /// Interim class to display checkbox and description info for each user option in XAML
    /// </summary>
    public class ColorTagTrainingUserOption : NotifyPropertyChangedBase
    {
        #region Fields

        #endregion // Fields
        #region Properties

        /// <summary>
        /// Gets the color tag option value
        /// </summary>
        public ColorTagChangeUserOptions OptionValue { get; }

        private string mDescription;

        /// <summary>
        /// Gets or sets instructions for the selected choice.  Empty means the option is not available.
        /// </summary>
        public string Description 
        { 
            get
            {
                return mDescription;
            }
            set
            {
                mDescription = value;
                IsAvailable = !String.IsNullOrEmpty(value);
                OnPropertyChanged(nameof(Description));
            }
        }

        private bool mIsCurrentlySelected;

        /// <summary>
        /// Gets or sets whether the user has currently selected this option
        /// </summary>
        public bool IsCurrentlySelected
        {
            get
            {
                return mIsCurrentlySelected;
            }
            set
            {
                mIsCurrentlySelected = value;
                OnPropertyChanged(nameof(IsCurrentlySelected));
            }
        }

        private bool mIsAvailable;

        /// <summary>
        /// Gets or sets whether this is a valid option for the current item
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return mIsAvailable;
            }
            set
            {
                mIsAvailable = value;
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        #endregion // Properties
        #region Constructors

        public ColorTagTrainingUserOption(ColorTagChangeUserOptions option)
        {
            OptionValue = option;
        }

        #endregion // Constructors
    }
}
