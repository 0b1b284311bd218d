/*
 * Runs a toolbox calibration as a chain of queued steps. The chain has an optional confirmation, a
 * precondition check, a switch of the toolbox into locked maintenance mode, each worker the
 * subclass supplies, and then a drawer-closing prompt followed by a switch to suspend mode. Each
 * step reports through OnActionComplete, which runs on a background task and checks the result and
 * the active work area's system-mode conditions before it dequeues the next step. The queue, the
 * recorded error condition and the relock flag are therefore shared across those callbacks. A
 * failure discards the remaining steps but still queues the relock once. The wrapped callback
 * writes a Completed or Canceled calibration log entry before it calls the caller's callback.
 */
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Enums;
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  public abstract class AbstractCalibrator : AbstractOverlayVM
  {
    /// <summary>
    /// Mode support is checked first, so a layer that cannot set the system mode yields
    /// Android_Unable_To_Set_Mode even on a simulator; the simulator code is returned only when
    /// mode setting is supported.
    /// </summary>
    protected static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
    {
      if (toolboxHardware.HardwareLayer.SupportsSetSystemMode == false)
      {
        return new ConditionInfo(ConditionCodes.Android_Unable_To_Set_Mode, ConditionLocations.ToolBoxCalibration, null);
      }

      if (toolboxHardware.IsSimulator == true)
      {
        return new ConditionInfo(ConditionCodes.Simulator_Mode_Operation_Not_Permitted, ConditionLocations.ToolBoxCalibration, null);
      }

      return new ConditionInfo(ConditionCodes.Success, ConditionLocations.ToolBoxCalibration, null);
    }

    protected IDeviceInfo mInfo;
    protected ToolboxHardware mToolboxHardware;

    protected abstract ConditionLocations Location { get; }

    /// <summary>
    /// Passed unchanged into every Started, Completed and Canceled log entry, and null when no
    /// drawer is set.
    /// </summary>
    protected Nullable<int> Drawer { get; set; }
    public abstract string PrestartWarning { get; }

    readonly Action<object> mCallback;
    /// <summary>
    /// Becomes non-null once the precondition check or any step fails; it selects Canceled over
    /// Completed in the wrapped callback and stops OnActionComplete from calling that callback when
    /// the queue runs dry.
    /// </summary>
    private ConditionInfo mErrorCondition = null;

    public string WaitMessage
    {
      get { return LocalizedText.GUIStrings.PleaseWait; }
    }

    protected AbstractCalibrator(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
        : base(info)
    {
      mInfo = info;
      mToolboxHardware = toolboxHardware;

      // The Completed or Canceled choice is made when the callback fires, not when it is built, so
      // it reflects whatever error was recorded by then.
      mCallback = (x) =>
      {
        if (mErrorCondition == null)
        {
          mInfo.SaveEventLogToDatabase(CalibrationLogBuilder.Completed(mInfo.EventInfo, Location.ToString(), Drawer, null));
        }
        else
        {
          mInfo.SaveEventLogToDatabase(CalibrationLogBuilder.Canceled(mInfo.EventInfo, Location.ToString(), Drawer, mErrorCondition, null));
        }

        callback(x);
      };
    }

    protected void Start()
    {
      // Declining the confirmation skips Do entirely, so nothing is logged and the caller's
      // callback is never invoked.
      if (PrestartWarning != null)
      {
        var messageOverlay = new DialogOverlayVM(
            PrestartWarning + " " + LocalizedText.GUIStrings.AreYouSure,
            mInfo,
            result =>
            {
              if (result)
              {
                Do();
              }
            },
            LocalizedText.GUIStrings.Continue,
            LocalizedText.GUIStrings.Cancel);
        messageOverlay.Launch();
      }
      else
      {
        Do();
      }
    }

    /// <summary>
    /// Steps run one at a time: each dequeued step must end by calling OnActionComplete, which
    /// dequeues the next step, or the chain stops.
    /// </summary>
    Queue<Action> mActions;

    void OnActionComplete(ConditionCodes result)
    {
      OnActionComplete(new ConditionInfo(result, Location));
    }

    void OnActionComplete(ConditionInfo result)
    {
      ThreadHelper.BackgroundTaskWithDisplayHandler(
        Location,
        mInfo,
        () =>
        {
          // A null result counts as success and is used both to start the chain and to re-enter it
          // after a failure; on failure the error dialog's action delivers the callback, and the
          // remaining steps are replaced by a single relock unless one was already tried.
          if (result != null && result.Condition != ConditionCodes.Success)
          {
            Common.Log.Write(result.DevInfo());

            mErrorCondition = result;

            var dialog = new ErrorMessageOverlayVM(new ToolControlException(result), mInfo, () =>
            {
              mCallback?.Invoke(null);
            });
            dialog.Launch();

            mActions.Clear();

            if (!mRelockAttempted)
            {
              mActions.Enqueue(CloseDrawerPromptAndRelockToolbox);
            }

            // Re-entering with null on a separate task runs the queued relock through the normal
            // path, where the work-area check still applies.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
            {
              OnActionComplete(null);
            });
            return;
          }

          var workAreas = mInfo.WorkAreas;
          // When the active work area's conditions no longer hold, the queue is dropped without a
          // relock step and the wrapped callback is not called here, so this path writes no
          // Completed or Canceled entry.
          if (workAreas.AreSystemModeConditionsMetForWorkArea(workAreas.ActiveWorkArea) == false)
          {
            var errorMessageOverlayVm = new ErrorMessageOverlayVM(
              new ToolControlException(ConditionInfo.WorkAreaConditionsNotMet),
              mInfo,
              mInfo.SystemMode.CloseCurrentOrAllApplicationsAndgotoHome);

            errorMessageOverlayVm.Launch();
            mActions.Clear();
            return;
          }
          
          if (mActions.Count > 0)
          {
            mActions.Dequeue()();
          }
          else if (mErrorCondition == null)
          {
            mCallback?.Invoke(null);
          }
        },
        () =>
        {
          // This second delegate repeats the failure recovery but leaves mErrorCondition null, so
          // once the relock finishes, the empty queue triggers the callback and its Completed
          // entry.
          mActions.Clear();

          if (!mRelockAttempted)
          {
            mActions.Enqueue(CloseDrawerPromptAndRelockToolbox);
          }

          ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
          {
            OnActionComplete(null);
          });
        });
    }

    /// <summary>
    /// Set before the drawer prompt is shown, so the relock runs at most once per instance; nothing
    /// here resets it.
    /// </summary>
    bool mRelockAttempted = false;

    void CloseDrawerPromptAndRelockToolbox()
    {
      // A repeated relock request reports success at once, so the chain keeps moving without
      // prompting again.
      if (mRelockAttempted == true)
      {
        OnActionComplete(ConditionCodes.Success);
        return;
      }

      mRelockAttempted = true;

      new MessageOverlayVM(
        LocalizedText.GUIStrings.CloseDrawersWarning,
        mInfo,
        () =>
        {
          // Suspend is requested only after the drawer message's action runs, and its result
          // returns through OnActionComplete like any other step.
          mToolboxHardware.HardwareLayer.SetSystemModeManaged(
            new ToolBoxSecureHelper(
              mInfo,
              SystemModes.Suspend,
              OnActionComplete,
              logTransaction: true));
        }).Launch();
    }

    void Do()
    {
      // Started is logged before the precondition check, so a failed check leaves a Started entry
      // followed by a Canceled entry from the error dialog's callback.
      mInfo.SaveEventLogToDatabase(CalibrationLogBuilder.Started(mInfo.EventInfo, Location.ToString(), Drawer, null));

      mActions = new Queue<Action>();

      var ci = PreConditionCheck(mToolboxHardware);
      // On failure nothing is queued, and neither the overlay nor the Calibration operating mode
      // is published.
      if (ci.Condition != ConditionCodes.Success)
      {
        Common.Log.Write(ci.DevInfo());
        mErrorCondition = ci;
        var error = new ErrorMessageOverlayVM(
          new ToolControlException(ci), 
          mInfo,
          () =>
          {
            mCallback?.Invoke(null);
          });
        error.Launch();
        return;
      }

      mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
      mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Calibration);


      // Queue order is MaintenanceLocked mode first, then each worker from GetWorkers in list
      // order, then the drawer prompt with the Suspend relock; the final OnActionComplete(null)
      // starts the first step.
      mActions.Enqueue(() =>
      mToolboxHardware.HardwareLayer.SetSystemModeManaged(
        new ToolBoxSecureHelper(
          mInfo,
          SystemModes.MaintenanceLocked,
          OnActionComplete)));

      GetWorkers().ForEach(w => mActions.Enqueue(() => w.Start(OnActionComplete)));

      mActions.Enqueue(CloseDrawerPromptAndRelockToolbox);

      OnActionComplete(null);
    }

    /// <summary>
    /// Called once per Do; each worker's Start receives OnActionComplete and must report through it
    /// for the later steps to run.
    /// </summary>
    protected abstract List<AbstractCalibrationWorker> GetWorkers();
  }
}
