/*
 * Base view model for tool overlays that binds a set of AdvancedCommands to overridable handlers,
 * steps through mToolCollectionView with wrap-around, and puts an unsaved-changes prompt in front
 * of closing. Derived classes assign ToolChangeVM and mToolCollectionView, implement
 * ChangeSelectedTool, and call SelectedToolChanged, which hooks a change callback on the chosen
 * ToolDisplay. IsChanged reads that tool's flag and gates navigation, save/undo and the close
 * prompt. Every finishing path ends in OnFinished, which unhooks the callback and disposes
 * ToolChangeVM. Two template selectors at the end pick XAML templates from StatusEditOnly and
 * ShowFullIdCard.
 */
using Common;
using GuiShared;
using GuiShared.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Provides navigation of a framework element collection and save/undo
    /// functionality, complete with confirmation prompt on exit if changes were not handled.
    /// </summary>
    public abstract class AbstractToolOverlayVM : AbstractOverlayVM
    {
        /// <summary>
        /// The view of the collection.
        /// </summary>
        protected ICollectionView mToolCollectionView;

        private string mUserInstructions;

        #region Navigation

        /// <summary>
        /// Assigned by derived classes. IsChanged, CleanupSelectedTool and OnFinished tolerate null
        /// here through ?., but SelectedToolChanged calls it directly, so it must be set before a
        /// tool is selected.
        /// </summary>
        public ToolChangeVM ToolChangeVM { get; protected set; }

        /// <summary>
        /// When false, navigation is allowed even with pending edits, save and undo stay disabled,
        /// and Close finishes without prompting.
        /// </summary>
        public bool SupportsSaveUndo { get; }

        public ICommand SaveChangesCommand { get; }

        public ICommand UndoChangesCommand { get; }

        public ICommand ChangeMasterToolCommand { get; }

        public ICommand QuickEditCommand { get; }

        public bool SupportsChangeMasterToolCommand { get; }

        public ICommand CloseCommand { get; }

        public bool SupportsNavigation { get; }

        /// <summary>
        /// The command parameter must be a bool: true moves forward and false moves back; any other
        /// parameter fails the cast in the execute delegate.
        /// </summary>
        public ICommand NavigateCollectionCommand { get; }


        /// <summary>
        /// Changes the selected element based on the new collection selection.
        /// </summary>
        /// <param name="collectionCurrentSelection"></param>
        protected abstract void ChangeSelectedTool(object collectionCurrentSelection);

        #endregion Navigation

        /// <summary>
        /// Read by AbstractToolOverlayIdCardTemplateSelector to choose between the full and the
        /// mini ID card.
        /// </summary>
        public bool ShowFullIdCard => Info.GuiType.DisplayIsLarge();

        #region Save/Undo Changes

        /// <summary>
        /// True only when a selected tool display exists and reports changes; a null ToolChangeVM
        /// or null display yields false.
        /// </summary>
        public override bool IsChanged => ToolChangeVM?.SelectedToolDisplay?.IsChanged == true;

        #endregion Save/Undo Changes

        public string UserInstructions
        {
            get => mUserInstructions;
            // Notifies on every assignment, even when the text is unchanged.
            set
            {
                mUserInstructions = value;
                OnPropertyChanged(nameof(UserInstructions));
            }
        }

        /// <summary>
        /// Read by AbstractToolOverlayVmTemplateSelector to pick the status-only template.
        /// </summary>
        public bool StatusEditOnly { get; }

        protected AbstractToolOverlayVM(IDisplayManagerInfo info, bool supportsNavigation, bool supportsSaveUndo, bool statusEditOnly, bool supportsChangeMasterToolCommand)
             : base(info)
        {
            SupportsNavigation = supportsNavigation;
            SupportsSaveUndo = supportsSaveUndo;
            StatusEditOnly = statusEditOnly;
            SupportsChangeMasterToolCommand = supportsChangeMasterToolCommand;

            // Each command gets the error handler factory and its own ConditionLocations value,
            // and its delegates forward to the handlers in the Commands region.
            NavigateCollectionCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.OverlayNavigateCollectionCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => NavigateCollectionCommandCanExecute(),
                ExecuteDelegate = x => NavigateCollectionCommandExecute((bool)x)
            };

            SaveChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.OverlaySaveChangesCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = x => SaveChangesCommandExecute()
            };

            UndoChangesCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.OverlayUndoChangesCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => SaveUndoChangesCommandsCanExecute(),
                ExecuteDelegate = x => UndoChangesCommandExecute()
            };

            // Always enabled; the unsaved-changes check happens inside CloseCommandExecute instead
            // of disabling the button.
            CloseCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.OverlayCloseChangesCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => CloseCommandExecute()
            };

            ChangeMasterToolCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.OverlayChangeMasterToolCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ChangeMasterToolCommandCanExecute(),
                ExecuteDelegate = x => ChangeMasterToolCommandExecute()
            };
            QuickEditCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.OverlayQuickEditCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => QuickEditCommandCanExecute(),
                ExecuteDelegate = x => QuickEditCommandExecute()
            };
        }

        #region Cleanup

        /// <summary>
        /// Virtual cleanup of the selected tool, called when changing to a new tool
        /// or finishing the view. Removes the change callback of this view model.
        /// </summary>
        protected virtual void CleanupSelectedTool()
        {
            // Uses the same key that SelectedToolChanged registers, so it removes only this
            // class's callback and leaves others on the tool in place.
            ToolChangeVM?.SelectedToolDisplay?.ChangedCallbacks.Remove(nameof(AbstractToolOverlayVM));
        }

        /// <summary>
        /// Switches the selection to the input ToolDisplay, refreshing the tool change view
        /// whenever the tool changes and updating the user instructions.
        /// </summary>
        /// <param name="tool"></param>
        protected void SelectedToolChanged(ToolDisplay tool)
        {
            // Unhooks the tool ToolChangeVM currently holds before the new tool is hooked and
            // handed to ToolChangeVM.
            CleanupSelectedTool();

            // Any change reported by the tool refreshes ToolChangeVM, which in turn drives
            // IsChanged-dependent UI.
            tool.ChangedCallbacks.Add(nameof(AbstractToolOverlayVM), x => ToolChangeVM.Refresh());
            ToolChangeVM.SelectedToolChanged(tool);

            // Text is the localized Editing word, a space, then the master tool's part number.
            UserInstructions = GUIStrings.Editing + @" " + tool.MasterTool.PartNumber;
        }

        protected override void OnFinished()
        {
            // Cleanup reads ToolChangeVM, so it must run before ToolChangeVM is disposed.
            CleanupSelectedTool();

            ToolChangeVM?.Dispose();

            base.OnFinished();
        }
        #endregion Cleanup

        #region Commands

        /// <summary>
        /// With save/undo supported, pending edits block moving to another tool until they are
        /// saved or undone.
        /// </summary>
        private bool NavigateCollectionCommandCanExecute() => SupportsNavigation && ((SupportsSaveUndo == false) || (IsChanged == false));

        private void NavigateCollectionCommandExecute(bool isMoveForward)
        {
            // Wraps at both ends: with 3 items at position 2, next lands after last and is reset
            // to position 0; previous from position 0 lands before first and is reset to position
            // 2.
            if (isMoveForward)
            {
                ThreadHelper.MoveCurrentToNextOnUIThread(mToolCollectionView);
                if (mToolCollectionView.IsCurrentAfterLast)
                {
                    ThreadHelper.MoveCurrentToFirstOnUIThread(mToolCollectionView);
                }
            }
            else
            {
                ThreadHelper.MoveCurrentToPreviousOnUIThread(mToolCollectionView);
                if (mToolCollectionView.IsCurrentBeforeFirst)
                {
                    ThreadHelper.MoveCurrentToLastOnUIThread(mToolCollectionView);
                }
            }

            // The derived class maps the collection's new current item onto its selected tool.
            ChangeSelectedTool(mToolCollectionView.CurrentItem);
        }

        /// <summary>
        /// Returns whether the save succeeded. The base returns false, so choosing save in the
        /// close dialog leaves the overlay open unless a derived class overrides this.
        /// </summary>
        protected virtual bool SaveChangesCommandExecute()
        {
            return false;
        }

        protected virtual bool SaveUndoChangesCommandsCanExecute() => SupportsSaveUndo && IsChanged;

        protected virtual void UndoChangesCommandExecute()
        {
        }

        private void CloseCommandExecute()
        {
            if (SupportsSaveUndo && IsChanged)
            {
                // Emit a warning...
                Log.Write("Unsaved changes, asking user to confirm close");
                new DialogUnsavedChangesVM(Info, OnUnsavedChangesUserResponse).Launch();
            }
            else
            {
                OnFinished();
            }
        }

        private void OnUnsavedChangesUserResponse(bool? saveChanges)
        {
            if (saveChanges == true)
            {
                Log.Write("User selected save changes");
                // Finishes only on a successful save; a failed save keeps the overlay open with
                // its edits.
                if (SaveChangesCommandExecute())
                {
                    OnFinished();
                }
            }
            else if (saveChanges == false)
            {
                Log.Write("User selected discard changes");
                OnFinished();
            }
            else
            {
                Log.Write("User selected return to screen");
                // Cancelled exit
            }
        }

        /// <summary>
        /// Disabled in the base; derived classes override this and QuickEditCommandExecute
        /// together.
        /// </summary>
        protected virtual bool QuickEditCommandCanExecute() => false;

        protected virtual void QuickEditCommandExecute()
        {
        }

        /// <summary>
        /// Disabled in the base; derived classes override this and ChangeMasterToolCommandExecute
        /// together.
        /// </summary>
        protected virtual bool ChangeMasterToolCommandCanExecute() => false;

        protected virtual void ChangeMasterToolCommandExecute()
        {
        }

        #endregion Commands
    }

    public class AbstractToolOverlayVmTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }

        public DataTemplate StatusOnlyTemplate { get; set; }

        public DataTemplate InfoOnlyTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Status-edit-only overlays get StatusOnlyTemplate; every other item, including
            // non-overlay items, gets StandardTemplate.
            if (item is AbstractToolOverlayVM avm && avm.StatusEditOnly)
            {
                return StatusOnlyTemplate;
            }

            return StandardTemplate;
        }
    }

    public class AbstractToolOverlayIdCardTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MiniCardTemplate { get; set; }

        public DataTemplate FullCardTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is AbstractToolOverlayVM avm)
            {
                return avm.ShowFullIdCard ? FullCardTemplate : MiniCardTemplate;
            }

            // Items that are not AbstractToolOverlayVM fall back to the mini card.
            return MiniCardTemplate;
        }
    }
}
