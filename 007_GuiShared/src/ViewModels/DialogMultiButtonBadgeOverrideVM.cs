/*
 * Extends the multi-button dialog so that a badge scan can override the choice. If the scan
 * belongs to an employee holding mOverridePermission at mLocationCheckId, the dialog closes and
 * the employee's Id goes to the override callback instead of any button being run. Activate
 * requests scans and subscribes before base activation, and OnFinished reverses both. A scan and a
 * button press compete for the base class's mSelectionLock and mSelectionMade flag, so only the
 * first of them takes effect.
 */
using System;
using System.Collections.Generic;
using Common.EventAggregator.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace GuiShared.ViewModels
{
  public class DialogMultiButtonBadgeOverrideVM : DialogMultiButtonVM
  {
    private IDeviceInfoBase mDeviceInfo;
    private readonly Permissions mOverridePermission;
    /// <summary>
    /// The location used for the permission check is passed in rather than taken from the device.
    /// </summary>
    private readonly int mLocationCheckId;
    private readonly Action<int> mOverrideCallback;

    public DialogMultiButtonBadgeOverrideVM(IDeviceInfoBase info, string question, List<ScreenObjectSelectorDisplay> choices, Permissions overridePermission, int locationCheckId, Action<int> overrideCallback,  bool allowCancel = true, Action cancelledCallback = null, int inactivityTimeoutSeconds = 0) :
      base(info, question, choices, allowCancel, cancelledCallback, inactivityTimeoutSeconds)
    {
      mDeviceInfo = info;
      mOverridePermission = overridePermission;
      mLocationCheckId = locationCheckId;
      mOverrideCallback = overrideCallback;
    }

    public override void Activate()
    {
      Info.EventManager.GetEvent<Events.UserScanRequestEvent>().Publish(true);
      Info.EventManager.GetEvent<Events.UserScanIgnoreEvent>().Publish(true);
      // Subscribed on the publisher thread, so OnUserScanReceived runs on whichever thread raised
      // the scan.
      Info.EventManager.GetEvent<Events.UserScanReceivedEvent>().Subscribe(this.OnUserScanReceived, ThreadOption.PublisherThread, true);
      base.Activate();
    }

    protected override void OnFinished()
    {
      Info.EventManager.GetEvent<Events.UserScanReceivedEvent>().Unsubscribe(this.OnUserScanReceived);
      Info.EventManager.GetEvent<Events.UserScanRequestEvent>().Publish(false);
      Info.EventManager.GetEvent<Events.UserScanIgnoreEvent>().Publish(false);

      base.OnFinished();
    }

    private void OnUserScanReceived(UserScanData request)
    {
      ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DialogMultiButtonVM, Info, ()=> {
        WcfEmployee employee;

        // The permission check runs before the selection lock is taken, so the lock is held only
        // to claim the single selection.
        if(GuiShared.Device.Employees.BadgeScanHelpers.BadgePermissionCheck(mDeviceInfo, request, mLocationCheckId, mOverridePermission, out employee))
        {
          lock(mSelectionLock)
          {
            if(mSelectionMade == true)
            {
              return;
            }
            mSelectionMade = true;
          }

          // The overlay is finished, including unsubscribing from scans, before the override
          // callback runs.
          OnFinished();

          mOverrideCallback?.Invoke(employee.Id);
        }
        else
        {
          // A badge without the override permission only plays a sound; the dialog stays open for
          // a button press or another scan.
          Info.EventManager.GetEvent<Events.SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.WrongPatronProjection));
        }
      });
    }
  }
}
