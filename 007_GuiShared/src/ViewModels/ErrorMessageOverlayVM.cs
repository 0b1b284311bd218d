/*
 * Shows an error overlay built from a validation exception, a tool control exception, a condition,
 * or a title with technical text. Every constructor chains into the public title-based one, which
 * stores the callback, system information, technical text and error list, and logs the technical
 * text. Activate lays out lines for the embedded display before base activation. GetQrString joins
 * the technical text with each error item. OnFinished disposes the embedded controller and then
 * runs the callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
  public class ErrorMessageOverlayVM : AbstractStandardDeviceOverlayBaseVM
  {
    public string SystemInfo { get; }
    public string TechInfo { get; }
    public List<ErrorItem> ErrorCollection { get; }
    private readonly System.Action mCallback;
    private GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayController mEmbeddedController;

    public ErrorMessageOverlayVM(ToolControlSystem.ToolControlValidationException validationException, IDisplayManagerBase info, System.Action callback = null, string titleOverride = null, int? inactivityTimeoutSecs = null) :
      this(validationException.Condition, info, callback, validationException.ValidationErrors.Select(ve=> new ErrorItem(ve)).ToList(), titleOverride, inactivityTimeoutSecs)
    {

    }

    public ErrorMessageOverlayVM(ToolControlSystem.ToolControlException toolControlException, IDisplayManagerBase info, System.Action callback = null, string titleOverride = null, int? inactivityTimeoutSecs = null) : 
      this(toolControlException.Condition, info, callback, null, titleOverride, inactivityTimeoutSecs)
    {

    }

    public ErrorMessageOverlayVM(ToolControlSystem.ConditionInfo condition, IDisplayManagerBase info, System.Action callback = null, string titleOverride = null, int? inactivityTimeoutSecs = null) :
      this(condition, info, callback, null, titleOverride, inactivityTimeoutSecs)
    {

    }

    /// <summary>
    /// The title falls back to the localized Error text, the technical text comes from the
    /// condition's DevInfo, and the advance icon is off.
    /// </summary>
    private ErrorMessageOverlayVM(ToolControlSystem.ConditionInfo condition, IDisplayManagerBase info, System.Action callback, List<ErrorItem> errorDetailsList, string titleOverride = null, int? inactivityTimeoutSecs = null) :
      this(titleOverride ?? ToolControlSystem.LocalizedText.GUIStrings.Error, info, callback, 
        condition.DevInfo(), errorDetailsList, false, inactivityTimeoutSecs)
    {

    }

    public ErrorMessageOverlayVM(string title, IDisplayManagerBase info, Action callback,
      string techInfo, List<ErrorItem> errorDetailsList, bool useAdvanceInsteadOfCancelIcon = false, int? inactivityTimeoutSecs = null) : 
      base(title, info, HelpMenuKey.Undefined, true, inactivityTimeoutSecs ?? 0, false, useAdvanceInsteadOfCancelIcon, !useAdvanceInsteadOfCancelIcon, false, false, false)
    {
      mCallback = callback;
      SystemInfo = info.IdAndTimeStamp(true, null);
      TechInfo = techInfo;
      // A null list becomes empty, so GetQrString and bindings can iterate it without a null
      // check.
      ErrorCollection = errorDetailsList ?? new List<ErrorItem>();

      Common.Log.Write(techInfo);
    }

    public override void Activate()
    {
      if(Info.EmbeddedDisplay != null)
      {
        int userInputLineCount = 0;
        string[] userInstructionLines = null;
        // The instructions are shown only if they differ from the generic Error text, ignoring
        // case; otherwise they take no lines.
        if(string.Equals(UserInstructions, ToolControlSystem.LocalizedText.GUIStrings.Error, StringComparison.OrdinalIgnoreCase) == false)
        {
          userInstructionLines = GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayController.SpaceSplit(UserInstructions, Info.EmbeddedDisplay, true).ToArray();
          userInputLineCount = userInstructionLines.Length;
        }

        // The technical text is split at its first colon. The part before it is shown as lines,
        // and the part after the colon and the following space becomes the QR text; for example
        // "E12: details" gives lines from "E12" and the QR text "details".
        int errorCodeLine = TechInfo.IndexOf(':');
        string[] techLines = GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayController.SpaceSplit(errorCodeLine == -1 ? TechInfo : TechInfo.Substring(0, errorCodeLine), Info.EmbeddedDisplay, true).ToArray();

        // The array has room for the instruction and technical lines plus two trailing lines, and
        // at least four slots; for example 0 instruction lines and 1 technical line give max(3, 4)
        // = 4.
        var errorInstructions = new string[Math.Max(userInputLineCount + techLines.Length + 2, 4)];
        var index = 0;
        for(int q = 0; q < userInputLineCount; q++)
        {
          errorInstructions[index++] = userInstructionLines[q];
        }

        for(int q = 0; q < techLines.Length; q++)
        {
          errorInstructions[index++] = techLines[q];
        }

        // Padding to index 2 makes the identifier and timestamp lines land at index 2 or later,
        // even when there is no other content.
        while(index < 2)
        {
          errorInstructions[index++] = string.Empty;
        }

        errorInstructions[index++] = (Info.SystemIdentifier + " " +"9.18.1.0403");
        // The timestamp is in UTC and uses a two-digit year.
        errorInstructions[index++] = DateTime.UtcNow.ToString("yy/MM/dd HH:mm");

        // Error-code lines are counted only when there are no instruction lines, and at most 2;
        // for example 3 technical lines with no instructions give 2, while any instruction line
        // gives 0.
        int showErrorCodeLines = userInputLineCount == 0 ? techLines.Length : 0;
        if(showErrorCodeLines > 2)
        {
          showErrorCodeLines = 2;
        }

        string qrInfo;
        // No colon, or nothing after the colon and its following character, leaves the QR text
        // empty; for example "E12:" has length 4, which is not more than 3 + 2.
        if(errorCodeLine < 0 || TechInfo.Length <= errorCodeLine + 2)
        {
          qrInfo = string.Empty;
        }
        else
        {
          qrInfo = TechInfo.Substring(errorCodeLine + 2);
        }
        
        mEmbeddedController = new GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayController(Info, CancelCommand, qrInfo, showErrorCodeLines, errorInstructions, false);
      }

      base.Activate();
    }

    /// <summary>
    /// Starts from the technical text and appends one line per error item, in the form code, colon,
    /// user text.
    /// </summary>
    protected override string GetQrString()
    {
      StringBuilder qrString = new StringBuilder(TechInfo);
      foreach(var errorItem in this.ErrorCollection)
      {
        qrString.Append(errorItem.ErrorCode);
        qrString.Append(": ");
        qrString.AppendLine(errorItem.UserText);
      }

      return qrString.ToString();
    }

    /// <summary>
    /// Advance goes through the base finish path rather than the cancel path.
    /// </summary>
    protected override void AdvanceCommandExecute()
    {
      base.FinishCommandExecute();
    }

    protected override void OnFinished()
    {
      if(mEmbeddedController != null)
      {
        mEmbeddedController.Dispose();
        mEmbeddedController = null;
      }
      
      base.OnFinished();
      // The callback runs only after the base overlay has finished.
      mCallback?.Invoke();
    }

    /// <summary>
    /// Turns one validation error into display text and a code line. The field and error type are
    /// converted to display names through their type converters; the violating value and the
    /// not-unique information follow, and any details go on a new indented line. The code line
    /// shows the numeric field, numeric type and item id before the enum names; for example field
    /// 5, type 2 and item 7 give "Error 5/2/7: " followed by the two names.
    /// </summary>
    public class ErrorItem
    {
      public string UserText { get; }
      public string ErrorCode { get; }

      public ErrorItem(ToolControlSystem.ValidationError ve)
      {
        UserText = $"{TypeDescriptor.GetConverter(typeof(FieldTypes)).ConvertToString(ve.Field)} ({ve.ViolationValue}){ve.GetNotUniqueInfoString()}: {TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(ve.Type)}" + (string.IsNullOrEmpty(ve.Details) ? string.Empty : "\n   " + ve.Details);
        ErrorCode = $"{ToolControlSystem.LocalizedText.GUIStrings.Error} {(int)ve.Field}/{(int)ve.Type}/{ve.ItemId }: {ve.Field}/{ve.Type}";
      }
    }
  }
}
