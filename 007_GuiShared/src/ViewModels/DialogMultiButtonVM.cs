/*
 * Shows a question with a list of choices, re-wrapping each choice so that all of them share one
 * select command. The first selection or cancel claims mSelectionMade under mSelectionLock, and
 * later ones return at once; subclasses use the same pair. A selection finishes the overlay and
 * then runs the chosen item's own SelectCommand. A cancel marks the finish as a user cancel, so
 * OnFinished runs the cancelled callback. When the device has an embedded display, it mirrors the
 * question and choices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
  public class DialogMultiButtonVM : AbstractOverlayBaseVM<IDisplayManagerBase>
  {
    private GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayMenuController mDisplayController;
    private readonly System.Action mCancelledCallback;
    /// <summary>
    /// Protected so that subclasses offering other ways to answer can claim the same single
    /// selection.
    /// </summary>
    protected volatile bool mSelectionMade = false;
    protected readonly object mSelectionLock = new object();

    public DialogMultiButtonVM(IDisplayManagerBase info, string question, List<ScreenObjectSelectorDisplay> choices, bool allowCancel = true, System.Action cancelledCallback = null, int inactivityTimeoutSeconds = 0) : base(info, inactivityTimeoutSeconds)
    {
      QuestionText = question;
      mCancelledCallback = cancelledCallback;
      // allowCancel goes to the command factory, and the embedded menu gets a cancel command only
      // when it is true.
      CancelCommand = info.CommandFactory.Create(x => CancelCommandExecute(), ConditionLocations.DialogMultiButtonVM_CancelCommand, HandlerType.DisplayOverlay_Background, true, allowCancel);
      var selectOptionCommand = info.CommandFactory.Create(x => SelectionMade((ScreenObjectSelectorDisplay)x), ConditionLocations.DialogMultiButtonVMSelectOptionCommand, HandlerType.DisplayOverlay_Background, false, true);
      // Each wrapper keeps the original choice as its ScreenObject, which SelectionMade unwraps to
      // run the original SelectCommand; Background and IsVisible are copied onto the wrapper.
      Choices = choices.Select(c => new ScreenObjectSelectorDisplay(c, selectOptionCommand, c.Background, c.IsVisible)).ToList();

      if(Info.EmbeddedDisplay != null)
      {
        mDisplayController = new GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayMenuController(Info, question, Choices, allowCancel? this.CancelCommand : null);
      }
    }

    public string QuestionText { get; }
    public List<ScreenObjectSelectorDisplay> Choices { get; }

    private void SelectionMade(ScreenObjectSelectorDisplay selection)
    {      
      lock(mSelectionLock)
      {
        if(mSelectionMade == true)
        {
          return;
        }
        mSelectionMade = true;
      }

      Common.Log.Write("User Input: " +selection?.DisplayName);

      // The overlay is finished before the chosen command runs, so that command can open a new
      // overlay without this one still showing.
      OnFinished();

      var selectedChoice = (ScreenObjectSelectorDisplay)selection.ScreenObject;
      selectedChoice.SelectCommand.Execute(selectedChoice);
    }

    public ICommand CancelCommand { get; }
    private void CancelCommandExecute()
    {
      lock(mSelectionLock)
      {
        if(mSelectionMade == true)
        {
          return;
        }
        mSelectionMade = true;
      }
      // FinishType must be set before OnFinished, because OnFinished decides from it whether to
      // call the cancelled callback.
      FinishType = OverlayFinishTypes.UserCancel;

      OnFinished();
    }


    protected override void OnFinished()
    {
      if(mDisplayController != null)
      {
        mDisplayController.Dispose();
        mDisplayController = null;
      }

      base.OnFinished();
      // The cancelled callback runs after the base overlay has finished, and only for finish types
      // that report as cancelled.
      if(FinishType.IsCancelled())
      {
        mCancelledCallback?.Invoke();
      }
    }
  }
}
