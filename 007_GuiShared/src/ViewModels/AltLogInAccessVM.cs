/*
 * Runs an overlay that puts the device into a special diagnostics mode for an employee who holds
 * every permission in RequiredPermissions, either the employee already logged in or one who scans
 * a badge. Activate runs the optional pre-check and, if it passes, routes badge scans to this
 * overlay and subscribes to employee changes. The diagnostics command and accepted scans both
 * reach RequestDiagnosticsStart under mLockObject, which sets mLaunched and asks the hardware
 * layer to start the mode. On success the captured employee is logged in and the access action
 * runs with CleanupAfterAccessAction as its completion; on failure an error is shown and the state
 * is reset for another attempt. OnFinished undoes the scan route and subscription, disposes the
 * embedded display and then runs the chain callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.ViewModels
{
  public class AltLogInAccessVM : AbstractStandardDeviceOverlayBaseVM<object, IDeviceInfoBase>
  {
    private readonly IDeviceInfoBase mInfo;
    /// <summary>
    /// The access action is handed a completion callback, which here is always
    /// CleanupAfterAccessAction, and it must call it to log out, end the mode and close the
    /// overlay.
    /// </summary>
    private readonly Action<Action<object>> mAccessActionWithCallback;
    private readonly Action mChainCallback;
    private readonly Func<ToolControlSystem.ConditionInfo> mPreCheckCall;
    /// <summary>
    /// Set once a start has been requested and cleared only when the start fails, so further
    /// commands and scans are ignored while a start is pending or diagnostics are running.
    /// </summary>
    private volatile bool mLaunched;
    /// <summary>
    /// Guards mLaunched, mDiagnosticsEmployee and mPermissions; RequestDiagnosticsStart takes it
    /// again while its callers already hold it, which is allowed because C# locks are reentrant on
    /// the same thread.
    /// </summary>
    private readonly object mLockObject = new object();
    /// <summary>
    /// The employee and permission array captured when the start is requested, applied by
    /// SetLoggedInEmployee only after the hardware reports success.
    /// </summary>
    private WcfEmployee mDiagnosticsEmployee;
    private bool[] mPermissions;
    private string mMessageText;
    /// <summary>
    /// Created only when the device has an embedded display, so every use must allow for null.
    /// </summary>
    private GuiShared.Device.Hardware.EmbeddedDisplay.EmbeddedDisplayController mEmbeddedDisplayController;
    private bool mPreCheckPassed;

    public List<Permissions> RequiredPermissions { get; }

    public string MessageText
    {
      get
      {
        return mMessageText;
      }

      set
      {
        mMessageText = value;
        OnPropertyChanged(nameof(MessageText));
      }
    }

    public AltLogInAccessVM(string title, IDeviceInfoBase info, List<Permissions> requiredPermissions, Action<Action<object>> accessActionWithCallback, Func<ToolControlSystem.ConditionInfo> preCheckCall, Action chainCallback)
      : base(title, info, HelpMenuKey.Undefined, false, 0, false, true, false, false, false, false, null)
    {
      mInfo = info;
      RequiredPermissions = requiredPermissions;
      OnPropertyChanged(nameof(RequiredPermissions));
      mAccessActionWithCallback = accessActionWithCallback;
      mChainCallback = chainCallback;
      mPreCheckCall = preCheckCall;

      if(mInfo.EmbeddedDisplay != null)
      {
        // The embedded display's close and execute actions are wired to this overlay's Cancel and
        // Diagnostics commands.
        mEmbeddedDisplayController = new GuiShared.Device.Hardware.EmbeddedDisplay.EDC_ClosePlusExecuteCommand(mInfo, this.CancelCommand, this.DiagnosticsCommand, title);
      }
    }

    protected override void CancelCommandExecute()
    {
      // The special mode is ended on cancel even if no start was ever requested.
      mInfo.HardwareLayerBase.EndSpecialDiagnosticsMode();
      base.CancelCommandExecute();
    }

    /// <summary>
    /// The command is enabled only when an employee is logged in, RequiredPermissions is not null,
    /// every required permission is true in the device permission array indexed by its enum value,
    /// and the pre-check passed; for example a required permission with value 3 needs element 3 to
    /// be true.
    /// </summary>
    protected override System.Windows.Input.ICommand DiagnosticsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
    {
      return Info.CommandFactory.Create(x => DiagnosticsCommandExecute(),
        this,
        x => x.Info.IsEmployeeLoggedIn,
        y => y.Info.CurrentEmployeePermissionsAtDevice,
        z => z.RequiredPermissions,
        w => w.PreCheckPassed,
        (x, y, z, w) => x && z != null && z.All(p => y[(int)p]) &&  w,
        defaultLocation,
        HandlerType.DisplayOverlay_Background,
        true);
    }

    protected override void DiagnosticsCommandExecute()
    {
      lock(mLockObject)
      {
        if(mLaunched == false)
        {
          RequestDiagnosticsStart();
        }
      }
    }

    /// <summary>
    /// Checks run in order: no second request, pre-check must have passed, then an employee must be
    /// available. A logged-in employee overrides any employee captured from a scan; with nobody
    /// logged in, only a previously scanned employee allows the start.
    /// </summary>
    private void RequestDiagnosticsStart()
    {
      lock(mLockObject)
      {
        if(mLaunched)
        {
          Common.Log.Write("Diagnostics already requested, returning");
          return;
        }

        if(mPreCheckPassed == false)
        {
          Common.Log.Write("Pre check not passed, returning");
          return;
        }

        if(Info.IsEmployeeLoggedIn)
        {
          mDiagnosticsEmployee = Info.CurrentEmployee;
          mPermissions = mInfo.CurrentEmployeePermissionsAtDevice.ToArray();
        }
        else if(mDiagnosticsEmployee == null)
        {
          RefreshInstructions();
          // No logged-in employee and no scanned one: nothing starts, and only the instructions
          // are refreshed.
          return;
        }

        // Setting mLaunched before the hardware call means scans or commands arriving while the
        // start is pending are rejected.
        mLaunched = true;
        mInfo.HardwareLayerBase.StartSpecialDiagnosticsMode(OnDiagnosticsModeStartResult);
        RefreshInstructions();
      }
    }

    /// <summary>
    /// On success mLaunched stays true until the overlay finishes. On any other code the captured
    /// employee and permissions are cleared and mLaunched is reset, so the user can retry.
    /// </summary>
    private void OnDiagnosticsModeStartResult(ConditionCodes result)
    {
      lock(mLockObject)
      {
        if(result == ConditionCodes.Success)
        {
          mInfo.SetLoggedInEmployee(mDiagnosticsEmployee, mPermissions);
          mAccessActionWithCallback?.Invoke(this.CleanupAfterAccessAction);
        }
        else
        {
          new ErrorMessageOverlayVM(new ToolControlSystem.ConditionInfo(result, ConditionLocations.StartSpecialDiagnosticsModeCompleteEventHandler), Info).Launch();
          mLaunched = false;
          mDiagnosticsEmployee = null;
          mPermissions = null;
          RefreshInstructions();
        }
      }
    }

    public bool PreCheckPassed
    {
      get
      {
        return mPreCheckPassed;
      }
      set
      {
        mPreCheckPassed = value;
        OnPropertyChanged(nameof(PreCheckPassed));
      }
    }

    public override void Activate()
    {
      var preCheckResult = mPreCheckCall?.Invoke();
      // A null result or a Success condition counts as passed; on failure the scan route and employee
      // subscription are never set up.
      if(preCheckResult != null && preCheckResult.Condition != ToolControlSystem.Enums.ConditionCodes.Success)
      {
        PreCheckPassed = false;
        Common.Log.Write(preCheckResult.DevInfo());
        MessageText = preCheckResult.ShortDisplay + "\n" + preCheckResult.Details;
        return;
      }

      PreCheckPassed = true;
      // Asks for badge scans to be routed to OnUserScanDataEvent; OnFinished publishes the same
      // request with false to release the route.
      Info.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new GuiShared.Device.Login.LogInScanRouteRequest(true, nameof(AltLogInAccessVM), "alt login access special function", this.OnUserScanDataEvent));
      Info.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Subscribe(this.OnCurrentEmployeeUpdated, true);
      RefreshInstructions();
    }

    private void OnCurrentEmployeeUpdated(WcfEmployee newEmployee)
    {
      RefreshInstructions();
    }

    /// <summary>
    /// Picks the message and the short embedded display text from four states: nobody logged in,
    /// logged in with the start under way, logged in without every required permission, or logged
    /// in and ready to start.
    /// </summary>
    private void RefreshInstructions()
    {
      string qrDisplay;
      if(Info.IsEmployeeLoggedIn)
      {
        if(mLaunched)
        {
          qrDisplay = "Working...";
          // While diagnostics are running, the device's own logout is requested when the hardware
          // supports it; otherwise the hardware layer's own log-out message is shown.
          if(mInfo.HardwareLayerBase.SupportsLogout)
          {
            MessageText = ToolControlSystem.LocalizedText.GUIStrings.CompleteLogOutToContinue;
          }
          else
          {
            MessageText = mInfo.HardwareLayerBase.LogOutMessage;
          }
        }
        else if(RequiredPermissions.All(p => mInfo.CurrentEmployeePermissionsAtDevice[(int)p]) == false)
        {
          MessageText = ToolControlSystem.LocalizedText.GUIStrings.InsufficientPermissions;
          qrDisplay = "You don't have permission";
        }
        else
        {
          MessageText = ToolControlSystem.LocalizedText.GUIStrings.DiagnosticsStartRequiresEndSession +"\n" +ToolControlSystem.LocalizedText.GUIStrings.DiagnosticsStartInstructions;
          qrDisplay = "Press OK to start";
        }
      }
      else
      {
        MessageText = ToolControlSystem.LocalizedText.GUIStrings.ScanBadgeForAccess;
        qrDisplay = "Scan badge to start";
      }

      mEmbeddedDisplayController?.TextUpdated(qrDisplay);
    }

    /// <summary>
    /// Reverses what Activate set up, and runs the chain callback only after the base overlay has
    /// finished.
    /// </summary>
    protected override void OnFinished()
    {
      Info.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().Publish(new GuiShared.Device.Login.LogInScanRouteRequest(false, nameof(AltLogInAccessVM), "alt login access special function", this.OnUserScanDataEvent));
      Info.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Unsubscribe(this.OnCurrentEmployeeUpdated);

      if(mEmbeddedDisplayController != null)
      {
        mEmbeddedDisplayController.Dispose();
        mEmbeddedDisplayController = null;
      }

      base.OnFinished();
      mChainCallback?.Invoke();
    }

    private void OnUserScanDataEvent(UserScanData data)
    {
      // Exceptions thrown while checking the badge are passed to ExceptionDisplayHandler together
      // with this overlay's condition location.
      ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.AltLogInAccessVMOnUserScanDataEvent, Info, () => LaunchIfValidPermission(data));
    }

    private void LaunchIfValidPermission(UserScanData data)
    {
      lock(mLockObject)
      {
        // Scans do nothing while a start is pending or running, or while someone is logged in,
        // because a logged-in employee starts through the diagnostics command instead.
        if(mLaunched || Info.IsEmployeeLoggedIn)
        {
          return;
        }

        WcfEmployee employee;
        bool[] permissions;
        // The badge must grant every required permission at this device's own location; on success
        // the employee and permissions returned are kept for the start.
        if(GuiShared.Device.Employees.BadgeScanHelpers.BadgePermissionCheck(mInfo, data, mInfo.DeviceLocation.Id, RequiredPermissions, out employee, out permissions))
        {
          Common.Log.Write($"Employee {employee.Id} ({employee.DisplayName}) has permissions {string.Join(",", RequiredPermissions)}, launching alt log in access");
          mDiagnosticsEmployee = employee;
          mPermissions = permissions;
          RequestDiagnosticsStart();
        }
        else
        {
          // A rejected badge only gives sound and buzzer feedback and leaves the overlay open.
          Info.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.WrongPatronProjection));
          Info.EventManager.GetEvent<Events.BuzzerRequestEvent>().Publish(1);
        }
      }
    }

    /// <summary>
    /// Reverses the success path: logs the temporary employee out, ends the special mode, announces
    /// the logout and closes the overlay.
    /// </summary>
    private void CleanupAfterAccessAction(object a)
    {
      Common.Log.Write("Cleanup alt log in access, restoring logged out state");
      mInfo.SetLoggedOutEmployee();
      mInfo.HardwareLayerBase.EndSpecialDiagnosticsMode();
      Info.EventManager.GetEvent<Events.LogOutCompleteEvent>().Publish(new object());
      OnFinished();
    }
  }
}
