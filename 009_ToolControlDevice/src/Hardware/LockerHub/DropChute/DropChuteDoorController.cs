/*
 * Drives the drop chute door motor. Each open or close request creates and initializes a motor
 * controller on a background task, runs one motion command and disposes the controller. Only one
 * request may be pending: its callback sits in mFinishedCallback, and a second request while that
 * is set gets ResourceBusy at once. The pending callback is cleared and invoked when the
 * controller's Init completion handler reports success or failure, or is cleared and called
 * directly when creating or running the controller throws. Hardware is found by trying a fixed
 * list of controller types, and the type that reports two devices is remembered for later
 * requests.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using Common;
using ToolControlDevice.Hardware.DropChute;
using ToolControlDevice.Hardware.DropChute.Actuonix;
using ToolControlDevice.Hardware.DropChute.Pololu;
using ToolControlSystem;
using ToolControlSystem.Enums;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public class DropChuteDoorController : IDropChuteDoors
	{
		/// <summary>
		/// Passed to the MultiControllerControl constructor when that controller type is tried.
		/// </summary>
		public const double ACTUONIX_ACCURACY = 2.5;
		/// <summary>
		/// Static, so this lock serializes hardware access across every instance, although
		/// mFinishedCallback itself belongs to each instance.
		/// </summary>
		private static readonly object mLockObject = new object();
		/// <summary>
		/// Cached constructor of the detected controller type; null until detection succeeds, and
		/// null again after Dispose.
		/// </summary>
		private Func<IMotorController> mHardwareCtor;
		/// <summary>
		/// Non-null while a command is pending, and acts as the busy flag that ExecuteCommand
		/// checks.
		/// </summary>
		private Action<ConditionInfo> mFinishedCallback;

		/// <summary>
		/// Opening runs Forward(100) and closing runs Reverse(100); only the motion direction
		/// differs between the two requests.
		/// </summary>
		public void OpenChute(Action<ConditionInfo> finishedCallback)
		{
			Log.Write("Opening drop chute");
			ExecuteCommand(controller => { controller.Forward(100); }, finishedCallback);
		}

		public void CloseChute(Action<ConditionInfo> finishedCallback)
		{
			Log.Write("Closing drop chute");
			ExecuteCommand(controller => { controller.Reverse(100); }, finishedCallback);
		}

		// try to create and init the hardware
		private IMotorController GetInitializedController()
		{
			// Returns an initialized controller or throws ToolControlException with
			// NoResponseFromHardware and the collected detection messages. With a cached
			// constructor it builds and initializes that type directly, without checking the
			// device count; otherwise it tries each candidate in list order.
			IMotorController controller = null;
			var deviceCnt  = 0;
			var exceptions = new StringBuilder();
			if (mHardwareCtor != null)
			{
				InitController(mHardwareCtor);
			}
			else
			{
				var devices = new List<Func<IMotorController>>
				              {
					              () => new MultiControllerControl(ACTUONIX_ACCURACY),
					              () => new G218V15()
				              }; // add more devices here
				foreach (var hardwareCtor in devices)
				{
					try
					{
						InitController(hardwareCtor);
						// A candidate is accepted only when Init reports exactly two devices.
						// Example: if MultiControllerControl reports 1, that is logged as an
						// incorrect count, the controller is disposed and G218V15 is tried; if
						// G218V15 then reports 0, controller ends null and the method throws.
						if (deviceCnt == 2)
						{
							Log.Write($"Detected {controller.GetType()} hardware");
							mHardwareCtor = hardwareCtor;
							break;
						}
					}
					catch
					{
					}

					// An exception from a candidate is swallowed. Each rejected candidate then
					// adds one line to exceptions: a count of zero is recorded as a failed
					// detection, and any other count as the wrong number of devices.
					if (deviceCnt == 0)
					{
						exceptions.AppendLine($"Failed to detect {controller?.GetType()}");
					}
					else
					{
						// it's not our type of hardware
						exceptions.AppendLine($"Detected incorrect number of {controller.GetType()} devices: {deviceCnt}");
					}

					// dispose controller so we can create our next one
					controller?.Dispose();
					// Reset so that, after the last candidate, a null controller means nothing
					// matched.
					controller = null;
				}
			}

			if (controller == null)
			{
				// unsupported hardware
				Log.Write(Log.Type.Warning, exceptions.ToString());
				throw new ToolControlException(new ConditionInfo(ConditionCodes.NoResponseFromHardware,
				                                                 ConditionLocations.DropChuteController_929,
				                                                 exceptions.ToString()));
			}

			return controller;

			// useful shorthand: init controller and make assigments
			void InitController(Func<IMotorController> hardwareCtor)
			{
				controller = hardwareCtor();
				// Init returns the detected device count and registers a completion handler.
				// Whenever that handler runs, it takes and clears mFinishedCallback under the lock
				// and reports Success or HardwareCommandFailed at DropChuteController_929.
				deviceCnt = controller.Init(success =>
				                            {
					                            Action<ConditionInfo> callback;
					                            lock (mLockObject)
					                            {
						                            // All reads and clears of mFinishedCallback happen
						                            // under mLockObject, so a pending callback is
						                            // delivered at most once and the next request is no
						                            // longer reported as busy.
						                            callback             = mFinishedCallback;
						                            mFinishedCallback = null;

						                            // The caller's callback runs on its own background
						                            // task rather than inside this completion handler.
						                            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
						                                                                                        {
							                                                                                        callback?.Invoke(new ConditionInfo(success
								                                                                                                                        ? ConditionCodes
									                                                                                                                        .Success
								                                                                                                                        : ConditionCodes
									                                                                                                                        .HardwareCommandFailed,
							                                                                                                                       ConditionLocations
								                                                                                                                       .DropChuteController_929));
						                                                                                        });
					                            }
				                            });
			}
		}

		// create and init controller, then run passed in action on it
		private void ExecuteCommand(Action<IMotorController> motorAction, Action<ConditionInfo> finishedCallback)
		{
			// The check and the store happen under one lock, so two concurrent requests cannot
			// both pass the busy check.
			lock (mLockObject)
			{
				if (mFinishedCallback != null)
				{
					// hardware is busy!
					Log.Write("Drop chute busy ... command failed");
					// The rejected caller gets ResourceBusy at DropChuteController_930 on a
					// background task, and the pending command's callback is left in place.
					BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
					                                                            {
						                                                            finishedCallback
							                                                            ?.Invoke(new ConditionInfo(ConditionCodes
								                                                                                       .ResourceBusy,
							                                                                                       ConditionLocations
								                                                                                       .DropChuteController_930));
					                                                            });
					return;
				}

				mFinishedCallback = finishedCallback;
			}

			// Controller creation and the motion command run on a background task while holding
			// the lock, and ExecuteCommand does not wait for them.
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			                                                            {
				                                                            lock (mLockObject)
				                                                            {
					                                                            try
					                                                            {
						                                                            // The controller is disposed as soon as the motion
						                                                            // command returns. Success is reported only through
						                                                            // the Init completion handler, so mFinishedCallback
						                                                            // stays set until that handler runs.
						                                                            using (var controller = GetInitializedController()
						                                                            )
						                                                            {
							                                                            motorAction(controller);
						                                                            }
					                                                            }
					                                                            catch (ToolControlException e)
					                                                            {
						                                                            // Failures call the caller's callback directly and
						                                                            // clear mFinishedCallback so later commands can run.
						                                                            mFinishedCallback = null;
						                                                            // e.Condition carries NoResponseFromHardware when
						                                                            // detection found nothing, or whatever condition the
						                                                            // ToolControlException was thrown with.
						                                                            finishedCallback?.Invoke(e.Condition);
					                                                            }
					                                                            catch (Exception e)
					                                                            {
						                                                            // Any other failure is logged and reported as
						                                                            // MiscError with the exception message.
						                                                            mFinishedCallback = null;
						                                                            Log.Write(e);
						                                                            finishedCallback?.Invoke(new ConditionInfo(ConditionCodes.MiscError,
						                                                                                                       ConditionLocations
							                                                                                                       .DropChuteController_930,
						                                                                                                       e.Message));
					                                                            }
				                                                            }
			                                                            });
		}


		/// <summary>
		/// Clears only the cached constructor, so the next request repeats hardware detection; a
		/// pending callback is left as it is.
		/// </summary>
		public void Dispose()
		{
			mHardwareCtor = null;
		}
	}
}
