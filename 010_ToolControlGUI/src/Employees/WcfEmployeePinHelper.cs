using Common;
using Database.Validators;
using GuiShared;
using System.ServiceModel;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// Helps with prompting and check-in/checkout step for Pin processing
  /// </summary>
  public static class WcfEmployeePinHelper
  {
    /// <summary>
    /// Starts the update pin instance update
    /// </summary>
    public static void PromptForNewPinCode(IDisplayManagerInfo info, WcfEmployee employee, ConditionLocations conditionLocation, System.Action<WcfEmployeePin> callback)
    {
      // A timeout of 0 is passed here, unlike the confirmation prompt, which has a configurable
      // timeout.
      PinCodeEntryLaunch(info, GUIStrings.EnterNewPinCode, 0, (string response) =>
      ExceptionHelper.ExceptionDisplayHandler(conditionLocation, info, () =>
      {
        // A null response means the prompt was cancelled, so the callback is not invoked.
        if (response != null)
        {
          // Trimmed before validation and storage, so surrounding spaces are not part of the PIN.
          response = response.Trim();
          // A null employee (creating rather than editing) is validated with an employeeId of -1.
          var employeeId = (employee?.Id) ?? -1;
          var errors = WcfEmployeePinValidator.ValidateEnteredPin(response, employeeId);
          if (errors?.Count > 0)
          {
            // Thrown inside ExceptionDisplayHandler, so the errors are shown to the user and the
            // callback is skipped.
            throw new ToolControlValidationException(conditionLocation, errors);
          }

          callback(new WcfEmployeePin(employeeId, response));
        }

      }));
    }

    /// <summary>
    /// Will prompt for a pin code and check it against the provided employee pin instance.
    /// Bear in mind this is intended to be a WCF object, not a Db object - it's not suitable for passing directly to the DB layer unless you go through the update pin wcf service...
    /// </summary>
    /// <param name="additionalPromptInfo">Additional descriptive info for the user about what they're authorizing pin-wise</param>
    public static void PromptForPinConfirmation(this WcfEmployeePin employeePin, IDisplayManagerInfo info, System.Action<bool> callback, int inactivityTimeoutSeconds = 0, string additionalPromptInfo = null)
    {
      string promptTxt = GUIStrings.EnterPinCode;
      if (!string.IsNullOrEmpty(additionalPromptInfo))
      {
        promptTxt = $"{promptTxt} ({additionalPromptInfo})";
      }

      // The prompt sound is requested before the keypad opens.
      info.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(SoundFiles.PinPrompt1, null));
      PinCodeEntryLaunch(info, promptTxt, inactivityTimeoutSeconds, (string pin) =>
      {
        // A cancel and a timeout both arrive as null and are reported as a failed confirmation.
        if (pin == null)
        {
          Log.Write("User cancelled or prompt timed out");
          callback(false);
        }
        else
        {
          var pinDoesMatch = PinCheck(pin);
          if (!pinDoesMatch)
          {
            // A wrong PIN reports false only after the message is closed or times out, and no
            // retry is offered.
            var msgVm = new GuiShared.ViewModels.MessageOverlayVM(GUIStrings.IncorrectPinCode, info, () =>
            {
              callback(false);

            }, inactivityTimeoutSeconds);

            msgVm.Launch();
          }
          else
          {
            callback(true);
          }
        }

      });

      // The entered PIN is hashed with the stored salt and compared to the stored hash; the PIN is
      // not trimmed here, unlike when it is set.
      bool PinCheck(string pinToCheck) => employeePin.Hash.Equals(SaltedHasher.GetHash(pinToCheck, employeePin.Salt));
    }

    private static void PinCodeEntryLaunch(IDisplayManagerInfo info, string userPrompt, int inactivityTimeoutSeconds, System.Action<string> callback)
    {
      // Numeric keys only, and at most 8 digits.
      new TouchScreenKeyboardOverlayPwBoxVM(info, userPrompt, (string retVal) =>
      {
        callback(retVal);

      }, GuiShared.ViewModels.TouchScreenKeyboardKeySets.TenKey, maxLength: 8, inactivityTimeoutSeconds: inactivityTimeoutSeconds).Launch();
    }
  }
}
