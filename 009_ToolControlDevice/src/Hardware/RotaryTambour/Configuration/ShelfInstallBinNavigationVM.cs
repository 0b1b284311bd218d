/*
 * Runs a column-by-column shelf installation walk on a rotary tower, built on the base bin
 * navigation view model. Each completed column fetch lights the LEDs of that column's installed
 * shelves. In auto-advance mode it also opens the shelf install overlay by itself, and finishing
 * that overlay moves on to the next column. Cancelling the overlay clears all three mode flags.
 * Auto-advance starts from user option 1 after a message is confirmed, and the first empty column
 * met asks once whether empty columns should be skipped.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlGUI.Tools.Compartments;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
  public class ShelfInstallBinNavigationVM : BinNavigationVM
  {
    /// <summary>
    /// Set only inside the option 1 message's action, and cleared on an install cancel or at the
    /// Finished message.
    /// </summary>
    private bool mIsAutoAdvanceMode;
    private bool mSkipEmptyColumnsMode;
    /// <summary>
    /// Makes a "no" answer stick, so the skip prompt is not shown again for later empty columns;
    /// mSkipEmptyColumnsMode holds the answer itself.
    /// </summary>
    private bool mSkipEmptyColumnsModeIsAnswered;
    private Action<object> mCallback;
    /// <summary>
    /// Steps through the columns (in the given order, or the tower's own) to install shelves;
    /// the callback runs when the overlay ends.
    /// </summary>
    public ShelfInstallBinNavigationVM(IDeviceInfo info, Action<object> callback, IRotaryTambourTower tower, List<ColumnDisplay> columnDisplays, string title)
      : base(info, title, tower, null, columnDisplays)
    {
      this.mCallback = callback;
    }


    protected override void OnFinished()
    {
      base.OnFinished();
      // The callback may be null, and when present it always receives null.
      this.mCallback?.Invoke(null);
    }

    /// <summary>
    /// Left empty because this view works per column, not per bin.
    /// </summary>
    protected override void BinSelectedAction(BinDisplay selectedBin)
    {
    }

    protected override void ColumnFetchCompletedAction()
    {
      // LEDs are lit in every mode, so a manual user also sees where shelves are installed.
      List<int> installedShelves = this.SelectedColumnDisplay.GetLedAddressesForInstalledShelves();
      this.mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, installedShelves));
      if (!this.mIsAutoAdvanceMode)
        return;
      // For an empty column, skip mode jumps ahead, an unanswered prompt is shown, and an answered
      // "no" opens the install overlay anyway.
      if (installedShelves.Count == 0)
      {
        if (this.mSkipEmptyColumnsMode)
          this.AutoAdvanceToNextNonEmptyColumn();
        else if (!this.mSkipEmptyColumnsModeIsAnswered)
          this.PromptUserToSkipEmptyColumns();
        else
          this.CustomCommand.Execute(null);
      }
      else
        this.CustomCommand.Execute(null);
    }

    public override string CustomActionButtonText => GUIStrings.OpenDoorForShelfInstall;

    public override bool CustomCommandIsVisible => true;

    protected override bool CustomCommandCanExecute() => this.EnableFetchForSelectedColumn;

    protected override void CustomCommandExecute()
    {
      // The overlay title puts the column's display name on a second line under the install text.
      new ShelfInstallVM(this.SelectedColumnDisplay.StackAddress, this.SelectedColumnDisplay.ColumnAddress, this.SelectedColumnDisplay.DeviceIndex, GUIStrings.InstallShelves + "\n" + this.SelectedColumnDisplay.DisplayName, this.mDeviceInfo, this.ColumnDisplays, finishType =>
      {
        if (finishType.IsCancelled())
        {
          this.mIsAutoAdvanceMode = false;
          this.mSkipEmptyColumnsMode = false;
          this.mSkipEmptyColumnsModeIsAnswered = false;
          // Unticking option 1 means enabling auto-advance again shows the confirmation message
          // again.
          this.UserOption1IsEnabled = false;
          this.OnPropertyChanged("ShowMoveToSelectedOption");
        }
        else
        {
          // A normal finish in manual mode leaves the user on the same column.
          if (!this.mIsAutoAdvanceMode)
            return;
          this.ExecuteAutoAdvanceToNextColumn();
        }
      }).Launch();
    }

    private void ExecuteAutoAdvanceToNextColumn()
    {
      // With five columns the last index is 4, so finishing column 4 shows Finished instead of
      // stepping on.
      if (this.mSelectedColumnDisplayIndex == this.ColumnDisplays.Count - 1)
        new MessageOverlayVM(GUIStrings.Finished, mDeviceInfo, () =>
        {
          this.mIsAutoAdvanceMode = false;
          this.mSkipEmptyColumnsMode = false;
          this.mSkipEmptyColumnsModeIsAnswered = false;
          this.FinishCommand.Execute(null);
        }, 0, true, false).Launch();
      else
        this.NextColumnCommand.Execute(null);
    }

    public override bool SupportsCommands => false;

    public override bool ShowUserOption1 => true;

    protected override void OnUserOption1Changed()
    {
      if (!this.UserOption1IsEnabled)
        return;
      // Ticking the option does not start the mode; the flags change only when the message's
      // action runs.
      new MessageOverlayVM(GUIStrings.AutoAdvanceModeShelfInstallDescription + "\n" + GUIStrings.AutoAdvanceModeShelfInstallHowToCancel, mDeviceInfo, () =>
      {
        this.mIsAutoAdvanceMode = true;
        this.OnPropertyChanged("ShowMoveToSelectedOption");
        List<int> installedShelves = this.SelectedColumnDisplay.GetLedAddressesForInstalledShelves();
        this.mTowerInterface.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(null, installedShelves));
        // This repeats the fetch-complete logic for the current column, but an empty column always
        // prompts here.
        if (installedShelves.Count > 0)
          this.CustomCommand.Execute(null);
        else
          this.PromptUserToSkipEmptyColumns();
      }, 0, false, true).Launch();
    }

    private void PromptUserToSkipEmptyColumns()
    {
      new DialogOverlayVM(GUIStrings.AutoSkipColumnsWithNoBinsPrompt, mDeviceInfo, r =>
      {
        this.mSkipEmptyColumnsModeIsAnswered = true;
        // The dialog result becomes the skip mode directly, so true skips empty columns from now
        // on.
        this.mSkipEmptyColumnsMode = r;
        if (this.mSkipEmptyColumnsMode)
          this.AutoAdvanceToNextNonEmptyColumn();
        else
          this.CustomCommand.Execute(null);
      }, 0, false, 28.0).Launch();
    }

    private void AutoAdvanceToNextNonEmptyColumn()
    {
      // Moves forward while the following column has no installed shelves, stopping one column
      // before the next non-empty column, or at the last column when no later column has shelves.
      // For example, with five columns, index 1 and columns 2 and 3 empty, it stops at 3.
      while (this.mSelectedColumnDisplayIndex < this.ColumnDisplays.Count - 1 && this.ColumnDisplays[this.mSelectedColumnDisplayIndex + 1].GetLedAddressesForInstalledShelves().Count == 0)
        ++this.mSelectedColumnDisplayIndex;
      // The NextColumnCommand here then steps onto the non-empty column found above. If the loop
      // reached the last column, the Finished message is shown instead.
      this.ExecuteAutoAdvanceToNextColumn();
    }

    public override string UserOption1DisplayText => GUIStrings.EnableAutoAdvanceMode;

    public override bool ShowLedOption => false;

    public override bool ShowMoveToSelectedOption => false;

    protected override void CancelCommandExecute()
    {
      // With the door open, base cancel runs from the door transaction's callback, whatever its
      // result, and only after the user is asked to close the door.
      if (this.mDoorMonitor.DoorIsOpen.GetValueOrDefault())
        new DoorTransaction(this.mDeviceInfo, this.mTowerInterface, result => base.CancelCommandExecute(), GUIStrings.CloseDoorToContinue, true).Start();
      else
      {
        // LEDs are switched off before the base cancel, and the null-conditional chain tolerates a
        // missing tower or control interface.
        this.mTowerInterface?.RotaryControlInterface?.SendCommandToDevice(new LedsOffCommand(null));
        base.CancelCommandExecute();
      }
    }
  }
}
