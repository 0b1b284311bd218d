/*
 * Sends a drawer's assigned camera regions to every camera, with one command sequence per camera.
 * All sequences are started together, and each is advanced by its own command callbacks.
 * RegionSender splits the regions across the camera interfaces by 1-based camera number and
 * creates one SingleCameraRegionSender per interface. Each sender sends start training, then one
 * ROI command per region, then stop training, moving on only after a successful result. Each
 * sender reports to OnCameraRegionSenderResult, which cancels the others on a failure and calls
 * the owner's callback once every sender has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
	public class RegionSender
	{
		private int mPercentComplete;
		private List<SingleCameraRegionSender> mCameraRegionSenders;
		private readonly Action<ConditionInfo> mCallback;


		/// <summary>
		/// Keeps only the first failure, so later cancellations caused by that failure do not
		/// overwrite it.
		/// </summary>
		private ConditionInfo mFirstErrorResponse;

		/// <summary>
		/// Ensures mCallback is reported to only once.
		/// </summary>
		private bool mResultReported;

		public int PercentComplete
		{
			get
			{
				// Recomputed on each read from the senders' counters. Example: 3 of 8 regions sent
				// gives 37, because the int cast truncates 37.5.
				UpdateCompletionPercentage();
				return mPercentComplete;
			}
		}

		private readonly object mLockObject = new object();

		public RegionSender(int drawerNumber, List<IHardwareCommandExecuter> cameraSetInterface, List<AssignedSilData> assignedRegions, Action<ConditionInfo> callback)
		{
			mCallback = callback;
			mPercentComplete = 0;
			mCameraRegionSenders = new List<SingleCameraRegionSender>();
			var cameraGroups = assignedRegions.GroupBy(ar => ar.CameraNumber).ToList();
			// Camera numbers index cameraSetInterface from 1. Any group numbered below 1 or above
			// the interface count is rejected before any sender is created.
			if (cameraGroups.Any(gr => gr.Key > cameraSetInterface.Count || gr.Key < 1))
			{
				throw new Exception();
			}
			int cameraNumber = 1;
			foreach (var cameraInterface in cameraSetInterface)
			{
				// A camera with no regions still gets a sender, which sends start training and
				// stop training with nothing in between.
				var regionsForThisCamera = cameraGroups.FirstOrDefault(gr => gr.Key == cameraNumber)?.ToList();
				if (regionsForThisCamera == null)
				{ 
					regionsForThisCamera = new List<AssignedSilData>();
				}

				mCameraRegionSenders.Add(new SingleCameraRegionSender(cameraNumber.ToString(), drawerNumber, regionsForThisCamera, cameraInterface));

				cameraNumber++;
			}
		}

		public void StartSendingRegionsToCameras()
		{
			foreach (var regionSenders in mCameraRegionSenders)
			{
				regionSenders.StartSending(OnCameraRegionSenderResult);
			}
		}

		public void Cancel()
		{
			lock (mLockObject)
			{
				// Cancel is treated as a failure. It becomes the first error if none was recorded
				// yet, and every sender is cancelled.
				OnCameraRegionSenderResult(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.REGION_SENDER_CANCEL));
			}
		}

		private void UpdateCompletionPercentage()
		{
			int totalRegionCount = mCameraRegionSenders.Sum(crs => crs.RegionCount);
			int sentRegionCount = mCameraRegionSenders.Sum(crs => crs.SentRegions);

			if (totalRegionCount == 0)
			{
				// With no regions at all, completion is reported as 100, so there is no division
				// by zero.
				mPercentComplete = 100; 
				return;
			}

			mPercentComplete = (int)((sentRegionCount / (double)totalRegionCount) * 100);
		}

		private void OnCameraRegionSenderResult(ConditionInfo result)
		{
			bool failedOrDone = false;
			lock (mLockObject)
			{
				if (result.Condition != ConditionCodes.Success)
				{
					if (mFirstErrorResponse == null)
					{
						mFirstErrorResponse = result;
					}

					// Each sender's Cancel can call back into this method on the same thread. The
					// lock is reentrant, so this does not block, and the stored first error stays
					// unchanged.
					foreach (var sender in mCameraRegionSenders)
					{
						sender.Cancel();
					}
				}

				if (!mResultReported && mCameraRegionSenders.All(crs => crs.IsFinished))
				{
					mResultReported = true;
					failedOrDone = true;
				}
			}

			if (failedOrDone)
			{
				// The callback is invoked outside the lock. It runs only once, for the first call
				// that sees every sender finished.
				mCallback?.Invoke(mFirstErrorResponse ?? new ConditionInfo(ConditionCodes.Success, ConditionLocations.REGION_SENDER));
			}
		}
	}

	/// <summary>
	/// Drives one camera through Idle, StartTraining, SendingRois, StopTraining and Finished.
	/// Failed is reached from any unfinished state by a cancel or a failed command.
	/// </summary>
	internal class SingleCameraRegionSender
	{
		public enum CurrentStates
		{
			Idle,
			StartTraining,
			SendingRois,
			StopTraining,
			Finished,
			Failed
		}

		private List<AssignedSilData> mRegionsToSend;
		private IHardwareCommandExecuter mCameraInterface;
		private Action<ConditionInfo> mResultCallback;
		private readonly string mCameraId;
		private readonly int mDrawerNumber;
		
		/// <summary>
		/// While in SendingRois, this count is also the index of the next region to send.
		/// </summary>
		public int SentRegions { get; private set; }
		public int RegionCount { get; }
		public bool IsFinished { get; private set; }
		public CurrentStates CurrentState { get; private set; }


		public SingleCameraRegionSender(string cameraId, int drawerNumber, List<AssignedSilData> regionsToSend, IHardwareCommandExecuter cameraInterface)
		{
			mCameraId = cameraId;
			mCameraInterface = cameraInterface;
			mRegionsToSend = regionsToSend;
			RegionCount = regionsToSend.Count;
			SentRegions = 0;
			mDrawerNumber = drawerNumber;
			CurrentState = CurrentStates.Idle;
			IsFinished = false; 
		}

		public void StartSending(Action<ConditionInfo> callback)
		{
			// Only an idle sender starts, so a second call is ignored.
			if (CurrentState == CurrentStates.Idle)
			{
				mResultCallback = callback;
				ProcessSuccessResult();
			}
		}

		public void Cancel()
		{
			// A sender cancelled before StartSending has no callback yet, so it is only marked
			// finished.
			if (CurrentState != CurrentStates.Finished && CurrentState != CurrentStates.Failed)
			{
				CurrentState = CurrentStates.Failed;
				Finished(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.REGION_SENDER));
			}
		}

		private void SendNextPacket()
		{
			switch (CurrentState)
			{
				case CurrentStates.StartTraining:
					Common.Log.Write($"Sending start training to camera {mCameraId}, {mRegionsToSend.Count} assigned regions to send");
					mCameraInterface.SendCommandToDevice(new DrawerTrainingStateToggleCommand(mDrawerNumber, true, OnCameraSendDataResult));
					break;
				case CurrentStates.SendingRois:
					var region = mRegionsToSend[SentRegions];
					mCameraInterface.SendCommandToDevice(new DefineCameraRoiCommand(region.CameraRegionID, region.Silhouette,OnCameraSendDataResult));
					break;
				case CurrentStates.StopTraining:
					Common.Log.Write("Sending stop training to camera " + mCameraId);
					mCameraInterface.SendCommandToDevice(new DrawerTrainingStateToggleCommand(mDrawerNumber, false, OnCameraSendDataResult));
					break;
				case CurrentStates.Finished:
					Finished(new ConditionInfo(ConditionCodes.Success, ConditionLocations.REGION_SENDER));
					break;
			}
		}

		/// <summary>
		/// Advances the state for the command that just succeeded, then sends the command for the
		/// new state. Example with two regions: StartTraining, ROI 0, ROI 1 and StopTraining are
		/// sent in turn, then Finished reports Success.
		/// </summary>
		private void ProcessSuccessResult()
		{
			switch (CurrentState)
			{
				case CurrentStates.Idle:
					CurrentState = CurrentStates.StartTraining;
					break;
				case CurrentStates.StartTraining:
					if (mRegionsToSend.Count > 0)
					{
						CurrentState = CurrentStates.SendingRois;
					}
					else
					{
						CurrentState = CurrentStates.StopTraining;
					}
					break;
				case CurrentStates.SendingRois:
					SentRegions++;
					// Moves on to StopTraining only after the last region's command succeeds.
					if (SentRegions == mRegionsToSend.Count)
					{
						CurrentState = CurrentStates.StopTraining;
					}
					break;
				case CurrentStates.StopTraining:
					CurrentState = CurrentStates.Finished;
					break;
				// A success that arrives after a cancel or failure sends nothing further.
				case CurrentStates.Failed:
					return;
			}

			SendNextPacket();
		}

		private void OnCameraSendDataResult(CommandResults result)
		{
			
			if (result == CommandResults.Success)
			{
				ProcessSuccessResult();
				return;
			}
		
			// While regions remain unsent, the log names the region at SentRegions. Otherwise the
			// failure is logged as happening in the stop training sequence.
			if (SentRegions < mRegionsToSend.Count)
			{
				Common.Log.Write(Common.Log.Type.Warning, $"Failed on camera#: {mCameraId}, camRegionId: {mRegionsToSend[SentRegions].CameraRegionID}, sil: {mRegionsToSend[SentRegions].Silhouette.LogInfo()}");
			}
			else
			{
				Common.Log.Write(Common.Log.Type.Warning, "Failed on camera#: " + mCameraId + ", stop training sequence");
			}

			// The state is captured before the switch to Failed, so the message names where the
			// sequence stopped.
			var state = CurrentState;
			CurrentState = CurrentStates.Failed;

			// A Canceled command result maps to MOTION_CANCELLED, and any other failure maps to
			// MOTION_FAILED.
			Finished(new ConditionInfo(result == CommandResults.Canceled ? ConditionCodes.MOTION_CANCELLED : ConditionCodes.MOTION_FAILED, ConditionLocations.REGION_SENDER, $"Camera {mCameraId}, {state}, {SentRegions}/{RegionCount} regions sent."));
		}

		private void Finished(ConditionInfo result)
		{
			// IsFinished makes the result callback fire at most once per sender, whether the
			// sender ends in success, failure or cancel.
			if (!IsFinished)
			{
				IsFinished = true;
				mResultCallback?.Invoke(result);
			}
		}
	}
}
