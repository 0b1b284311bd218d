/*
 * Prompts about unsaved changes with three outcomes passed to the callback: true to save, false to
 * discard, and null to return without doing either. Every path finishes the overlay before the
 * callback runs. When the device has an embedded display, a menu mirrors the choices: Return uses
 * CancelCommand, the save and clear items execute AnswerCommand with true or false, and
 * CancelCommand also serves as the menu's cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.ViewModels
{
  public class DialogUnsavedChangesVM : AbstractOverlayBaseVM<IDisplayManagerBase>
  {
    GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayMenuController mEmbeddedDisplay;
    /// <summary>
    /// Receives the nullable answer; null means the user went back rather than saving or
    /// discarding.
    /// </summary>
    private Action<bool?> mCallback;

    public DialogUnsavedChangesVM(IDisplayManagerBase info, Action<bool?> callback, string changesType = null) : base(info)
    {
      mCallback = callback;

      AnswerCommand = info.CommandFactory.Create(x => Answered((bool)x), ConditionLocations.DialogUnsavedChangesVM_AnswerCommand, HandlerType.DisplayOverlay_Background,false,true);
      CancelCommand = info.CommandFactory.Create(x => CancelExecute(), ConditionLocations.DialogUnsavedChangesVM_CancelCommand, HandlerType.DisplayOverlay_Background, true, true);

      if(changesType != null)
      {
        // A prefix names the kind of change; for example a changesType of "Schedule" gives
        // "Schedule: " followed by the localized warning.
        QuestionText = changesType +": " +ToolControlSystem.LocalizedText.GUIStrings.UnsavedChangesWarning;
      }
      else
      {
        QuestionText = ToolControlSystem.LocalizedText.GUIStrings.UnsavedChangesWarning;
      }

      if(info.EmbeddedDisplay != null)
      {
        mEmbeddedDisplay = new GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayMenuController(info, "Save changes?",
          new List<MainMenuItem>()
          {
            new MainMenuItem("Return", CancelCommand), 
            new MainMenuItem("Save changes", () => this.AnswerCommand.Execute(true), ConditionLocations.DialogUnsavedChangesVM_AnswerCommand, info),
            new MainMenuItem("Clear changes", () => this.AnswerCommand.Execute(false), ConditionLocations.DialogUnsavedChangesVM_AnswerCommand, info),
          }, CancelCommand);
      }
    }

    public string QuestionText { get; }
    public ICommand AnswerCommand { get; }
    public ICommand CancelCommand { get; }

    private void Answered(bool answer)
    {
      Common.Log.Write("User selected " + (answer ? "save changes" : "discard changes"));

      OnFinished();
      mCallback?.Invoke(answer);
    }

    /// <summary>
    /// Cancel reports null, which the callback must tell apart from an explicit discard (false).
    /// </summary>
    private void CancelExecute()
    {
      OnFinished();
      mCallback?.Invoke(null);
    }

    protected override void OnFinished()
    {
      if(mEmbeddedDisplay != null)
      {
        mEmbeddedDisplay.Dispose();
        mEmbeddedDisplay = null;
      }

      base.OnFinished();
    }
  }
}
