/*
 * Runs the bag-reload workflow as an ordered list of steps handed to the
 * AbstractToolReturnWorkFlow base: unlock the bag/tag drawer and wait for it to close, optionally
 * ask the employee to clear the device's RestockBagTagDrawer status, then play a completion sound.
 * Each path through a step ends in a NextTask call or passes control to a callback or base-class
 * helper that carries on. The door step advances with a ConditionInfo built from the door result,
 * while the other steps advance without one. The steps share only the base class's mInfo, and the
 * dialog answer reaches the status change through the OnClearStatusAnswer callback.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.BagReload
{
	/// <summary>
	/// Holds no fields of its own; every step reads hardware, employee permissions and device
	/// status through mInfo.
	/// </summary>
	public class BagReloadStateManager : AbstractToolReturnWorkFlow
	{
		public BagReloadStateManager(IDeviceInfo info) : base(info)
		{
		}

		/// <summary>
		/// The steps run in list order, so the status question is asked only after the door step
		/// has finished and the sound plays last.
		/// </summary>
		protected override List<Action> MakeTaskList()
		{
			return new List<Action>
			       {
				       OpenBagDoorAndWaitForDoorClose,
				       CheckOnClearingRestockStatus,
				       FinalUserFeedback
			       };
		}

		/// <summary>
		/// Uses the first BagTagDrawer module item in the locker's Fx setup; a device with no such
		/// drawer, or whose hardware interface is not ILockerHubMainHw, logs and skips straight to
		/// the next step.
		/// </summary>
		private void OpenBagDoorAndWaitForDoorClose()
		{
			var hardwareLayer = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
			var bagTagDrawer = hardwareLayer?.FxSetup.FilterModuleItemsByType(FxModuleItemTypes.BagTagDrawer)
			                                .FirstOrDefault();
			if (bagTagDrawer != null)
			{
				// The LEDs mark the drawer first, and the door is opened only from the completion
				// callback of that indication.
				DoorOperations.LedIndicateOpenDoor(mInfo,
				                                   bagTagDrawer.Address,
				                                   () =>
				                                   {
					                                   // Monitoring ends on any of the three listed cancel
					                                   // reasons, and the resulting condition code arrives
					                                   // as r in the lambda below.
					                                   DoorOperations.OpenDoorAndMonitor(mInfo,
					                                                                     bagTagDrawer.Address,
					                                                                     GUIStrings.ReloadBagsInBagDrawer,
					                                                                     new List<FxDoorOperationCancelReasons>
					                                                                     {
						                                                                     FxDoorOperationCancelReasons.DoorsClosedNotReading,
						                                                                     FxDoorOperationCancelReasons.DoorTimeout,
						                                                                     FxDoorOperationCancelReasons.CancelProcess
					                                                                     },
					                                                                     r =>
					                                                                     {
						                                                                     // On a door timeout the base helper prompts with the
						                                                                     // CloseDoor text and carries on from there, so this
						                                                                     // branch does not call NextTask itself.
						                                                                     if (r == ConditionCodes.DoorTimeout)
						                                                                     {
							                                                                     MakeUserCloseDoorThenProceed(bagTagDrawer
								                                                                                                  .Address,
							                                                                                                  GUIStrings
								                                                                                                  .CloseDoor,
							                                                                                                  r,
							                                                                                                  ConditionLocations
								                                                                                                  .BagReloadManagerDoorRelated_853);
						                                                                     }
						                                                                     else
						                                                                     {
							                                                                     // Every other result first turns off all LEDs and
							                                                                     // only then advances, passing r on at
							                                                                     // BagReloadManagerDoorRelated_853 so the workflow
							                                                                     // sees how the door operation ended.
							                                                                     DoorOperations
								                                                                     .TurnOffAllLeds(mInfo,
								                                                                                     () => { NextTask(new ConditionInfo(r, ConditionLocations.BagReloadManagerDoorRelated_853)); });
						                                                                     }
					                                                                     });
				                                   });
			}
			else
			{
				Log.Write("No bag/tag drawer available, moving on to next step");
				NextTask();
			}
		}

		private void CheckOnClearingRestockStatus()
		{
			// Two nested ifs: the question is shown only when the employee holds the permission
			// and the device carries the RestockBagTagDrawer status.
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BagReloadManagerStatusRelevant_854, mInfo,
			                              delegate
			                              {
				                              // Records whether the dialog has taken over
				                              // advancing the workflow; the finally block reads
				                              // it.
				                              var isStatusDialogLaunched = false;
				                              try
				                              {
					                              // The older code checked a "CanAddMetalToolContainers"
					                              // permission id; the Permissions enum's nearest member is
					                              // TrackingBagsEdit (bag/container editing).
					                              if (mInfo.CurrentEmployeePermissionsAtDevice[
						                                  (int)Permissions.TrackingBagsEdit])
						                              if (DeviceStatusHelper.HasStatus(mInfo,
						                                                               mInfo.Device.ToolId.Value,
						                                                               ToolStatuses.RestockBagTagDrawer))
						                              {
							                              // From here the answer comes back through
							                              // OnClearStatusAnswer, which owns the NextTask call
							                              // for this step.
							                              new DialogOverlayVM(GUIStrings.ClearRestockStatus,
							                                                  mInfo,
							                                                  OnClearStatusAnswer).Launch();
							                              mInfo.EventManager
							                                   .GetEvent<SoundRequestEvent>()
							                                   .Publish(new SoundInfo(SoundFiles.Attention));
							                              isStatusDialogLaunched = true;
						                              }
				                              }
				                              finally
				                              {
					                              // Runs on every path, including an exception. When
					                              // no dialog was set up (permission missing, status
					                              // absent, or an exception before the flag is set),
					                              // the workflow still advances here. Once the flag is
					                              // set, OnClearStatusAnswer advances instead.
					                              if (isStatusDialogLaunched == false)
					                              {
						                              NextTask();
					                              }
				                              }
			                              });
		}

		/// <summary>
		/// Callback from the dialog. A yes answer sends a change for the RestockBagTagDrawer status; a no
		/// answer changes nothing.
		/// </summary>
		private void OnClearStatusAnswer(bool answer)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.BagReloadManagerSetStatus_855, mInfo,
			                              delegate
			                              {
				                              // The finally advances the workflow whether the
				                              // answer was no, the change succeeded, or Change
				                              // threw; in the last case NextTask runs first and
				                              // the exception then reaches ExceptionDisplayHandler
				                              // at BagReloadManagerSetStatus_855.
				                              try
				                              {
					                              // The change is made for the device's tool id at the
					                              // current device location, with a list holding only
					                              // RestockBagTagDrawer.
					                              if (answer)
						                              DeviceStatusHelper.Change(mInfo,
						                                                        mInfo.DeviceLocation.Id,
						                                                        mInfo.Device.ToolId.Value,
						                                                        new List<ToolStatuses>
						                                                        {
							                                                        ToolStatuses.RestockBagTagDrawer
						                                                        });
				                              }
				                              finally
				                              {
					                              NextTask();
				                              }
			                              });
		}

		/// <summary>
		/// Last step: publishes the completion sound and advances immediately after publishing it.
		/// </summary>
		private void FinalUserFeedback()
		{
			mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.RestockBagLoadComplete));
			NextTask();
		}
	}
}
