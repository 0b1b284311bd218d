/*
 * Asks a yes/no question. It can be answered through AnswerCommand with a bool parameter, through
 * the two embedded display menu items, or by the inactivity timer, which counts as no. Answered
 * finishes the overlay, calls the callback with the answer and then drops the callback, so any
 * later answer still finishes the overlay but reaches no one. The shorter constructor uses
 * localized Yes and No labels and does not speak the instructions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
  public class DialogOverlayVM : AbstractStandardDeviceOverlayBaseVM
  {
    private GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayMenuController mDisplayController;
    private Action<bool> mCallback;

    public DialogOverlayVM(string question, IDisplayManagerBase info, Action<bool> callback,
      string yesText, string noText, int timeoutSeconds = 0, bool speakUserInstructions = false, bool displayIdInfo = false, double messageFontSize = 28) : base(question, info, HelpMenuKey.Undefined, false,
        timeoutSeconds, speakUserInstructions, false, true, false, false, false, null)
    {
      YesText = yesText;
      NoText = noText;
      MessageFontSize = messageFontSize;
      mCallback = callback;


      // The command parameter is cast straight to bool, so the view must pass true or false.
      AnswerCommand = info.CommandFactory.Create(x => Answered((bool)x), ConditionLocations.DialogOverlayVMAnswerCommand, HandlerType.DisplayOverlay_Background, false, true);
      DisplayIdInfo = displayIdInfo;
      if(DisplayIdInfo)
      {
        // SystemInfo is computed only when ID information is to be shown and is null otherwise.
        SystemInfo = info.IdAndTimeStamp(true, null);
      }

      if(Info.EmbeddedDisplay != null)
      {
        // Both embedded menu items call Answered directly rather than going through AnswerCommand.
        mDisplayController = new GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayMenuController(Info, question, new List<MainMenuItem>() {
          new MainMenuItem(YesText, () => Answered(true), ConditionLocations.DialogOverlayVMAnswerCommand, Info)
          , new MainMenuItem(NoText, () => Answered(false), ConditionLocations.DialogOverlayVMAnswerCommand, Info)});
      }
    }

    public DialogOverlayVM(string question, IDisplayManagerBase info, Action<bool> callback,
      int timeoutSeconds = 0, bool displayIdInfo = false, double messageFontSize = 28) : this(question, info, callback, ToolControlSystem.LocalizedText.GUIStrings.Yes, ToolControlSystem.LocalizedText.GUIStrings.No,
        timeoutSeconds, false, displayIdInfo, messageFontSize)
    {
    }

    public string YesText { get; }
    public string NoText { get; }
    public bool DisplayIdInfo { get; }
    public string SystemInfo { get; }

    public double MessageFontSize { get; }
    public ICommand AnswerCommand { get; }

    protected override void OnInactivityTimerExpired()
    {
      // A timeout is reported to the callback exactly like the user choosing no.
      Answered(false);
    }

    private void Answered(bool answer)
    {
      Common.Log.Write(string.Format("User input: {0}", answer));

      OnFinished();

      mCallback?.Invoke(answer);
      // Clearing the callback means a second answer, for example a timeout racing a button press,
      // does not call it again.
      mCallback = null;
    }

    protected override void OnFinished()
    {
      if(mDisplayController != null)
      {
        mDisplayController.Dispose();
        mDisplayController = null;
      }
      base.OnFinished();
    }

  }
}
