/*
 * Moves responsibility for a list of tools from a source location to a destination in two stages:
 * a release to an intermediate location, then a request to the destination. If the request fails
 * and the source is a device that is a valid tool home, a third stage reverts the tools to the
 * source. Each stage gets an updater from the factory, executes it, and then either continues at
 * once or waits until a ToolResponsibilityUpdateEvent has arrived for every tool id before running
 * mNextStep. The stage methods and the event handler share mNextStep and mUpdatedToolIds. Each
 * stage resets the counter and sets mNextStep before executing, so events raised during execution
 * trigger the right continuation. The factory picks a local updater when the local location id
 * equals the target device location id, and a remote one otherwise.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
		public partial class ToolResponsibilityTransferVM : AbstractProgressLogVM
		{
				/// <summary>
				/// The tools being moved; progress is measured against its Count, and event ids not
				/// in it are ignored.
				/// </summary>
				private readonly List<int> mToolIds;
				private readonly int mSourceLocationId;
				private readonly int mDestinationLocationId;
				private int mDestinationDeviceId;
				private bool mAllowIssuedChild;
				private readonly int mTransferringEmployeeId;

				/// <summary>
				/// When non-null, progress text is mirrored to it, the progress bar is suppressed,
				/// and a failure ends the screen through OnFinished instead of showing an overlay.
				/// </summary>
				private Action<string> mProgressCallback;
				private readonly Action<ToolControlException> mTransferCompleteCallback;

				private WcfLocation mSourceLocation;
				private string mSourceLocationName;
				private string mDestinationLocationName;
				private string mTransferringLocationName;
				private int mDestinationDeviceParentId;
				private int? mLocalLocationId;

				/// <summary>
				/// When false, each stage continues right after its updater executes instead of
				/// waiting for one update event per tool.
				/// </summary>
				private bool mWaitForToolUpdates;

				private readonly IUserDefinedFieldCacheProvider mUdfCache;


				public ToolResponsibilityTransferVM(IDisplayManagerInfo info, List<int> toolIds, int sourceLocationId,
						int destinationLocationId, int transferringEmployeeId, IUserDefinedFieldCacheProvider udfCache,
						Action<string> progressCallback = null, Action<ToolControlException> transferCompleteCallback = null, bool waitForToolUpdates = true)
						: base(GUIStrings.Tool + ": " + GUIStrings.Transfer, info)
				{
						mToolIds = toolIds;
						mSourceLocationId = sourceLocationId;
						mDestinationLocationId = destinationLocationId;
						mTransferringEmployeeId = transferringEmployeeId;

						mProgressCallback = progressCallback;
						mTransferCompleteCallback = transferCompleteCallback;

						mWaitForToolUpdates = waitForToolUpdates;

						mUdfCache = udfCache;

						UpdateProgress(GUIStrings.Start);

						// Subscribes on the publisher thread, so the handler runs on whichever
						// thread raises the event; OnFinished removes the subscription.
						Info.EventManager.GetEvent<ToolResponsibilityUpdateEvent>().Subscribe(OnToolResponsibilityUpdateEvent, ThreadOption.PublisherThread, true);
				}

				/// <summary>
				/// Distinct tool ids reported during the current stage; it also serves as the lock
				/// for the event handler.
				/// </summary>
				private readonly List<int> mUpdatedToolIds = new List<int>();
				/// <summary>
				/// Continuation for the current stage, replaced by each stage before its updater
				/// executes.
				/// </summary>
				private Action mNextStep;
				/// <summary>
				/// Set once by LaunchFailureScreen under mFinishedLock, so later failure reports
				/// are dropped.
				/// </summary>
				private bool mFinished;
				private readonly object mFinishedLock = new object();


				#region Overrides

				public override void Activate()
				{
						base.Activate();

						// Execute runs on a background task; an exception escaping it is wrapped
						// and sent to the failure screen.
						ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.TransferTools_0, (e) => LaunchFailureScreen(new ToolControlException(e, null)), Execute);
				}

				protected override void OnFinished()
				{
						Info.EventManager.GetEvent<ToolResponsibilityUpdateEvent>().Unsubscribe(OnToolResponsibilityUpdateEvent);

						base.OnFinished();
				}

				#endregion


				#region Transfer functions

				/// <summary>
				/// First stage: the source location is passed as the target device, and the
				/// destination device's parent as the receiving location; RequestTools follows. A
				/// failure here ends the transfer without a revert.
				/// </summary>
				private void ReleaseTools()
				{
						try
						{
								UpdateProgress(GUIStrings.Releasing + ": " + mSourceLocationName + " => " + mTransferringLocationName);

								mUpdatedToolIds.Clear();

								mNextStep = RequestTools;

								// NOTE: Since users explicitly have radio buttons to determine the destination (device/Tb/Cart), we need to override the default LocationType behavior in GetReleaseUpdater()
								AbstractToolResponsibilityGuiUpdater updater = ToolResponsibilityUpdaterFactory.GetReleaseUpdater(
										mToolIds, mSourceLocationId, mDestinationDeviceParentId, mTransferringEmployeeId, mAllowIssuedChild, mUdfCache, mLocalLocationId);

								// When waiting, RequestTools is started by the event handler once
								// the last tool reports.
								updater.Execute(Info);

								if (!mWaitForToolUpdates)
								{
										mNextStep();
								}
						}
						catch (ToolControlException error)
						{
								UpdateProgress(error.Message);
								LaunchFailureScreen(error);
						}
						catch (Exception ex)
						{
								Log.Write(ex);
								ToolControlException error = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.TransferTools_0), null);
								UpdateProgress(error.Message);
								LaunchFailureScreen(error);
						}
				}

				/// <summary>
				/// Second stage: sends the tools to the destination location through the
				/// destination device, then shows the success screen.
				/// </summary>
				private void RequestTools()
				{
						try
						{
								UpdateProgress(GUIStrings.Requesting + ": " + mTransferringLocationName + " => " + mDestinationLocationName);

								mUpdatedToolIds.Clear();

								mNextStep = () =>
								{
										LaunchSuccessScreen();
								};

								AbstractToolResponsibilityGuiUpdater updater = ToolResponsibilityUpdaterFactory.GetRequestUpdater(
										mToolIds, mDestinationLocationId, mDestinationDeviceId, mAllowIssuedChild, mUdfCache, mLocalLocationId);

								updater.Execute(Info);

								if (!mWaitForToolUpdates)
								{
										mNextStep();
								}
						}
						catch (ToolControlException ex)
						{
								Log.Write(ex);
								UpdateProgress(ex.Message);
								// Only attempt reverting if user isn't going to a device to do the checkout
								if (mSourceLocation.LocationType.IsDevice() && mSourceLocation.LocationType.IsValidToolHome())
								{
										RevertTools(() => LaunchFailureScreen(ex));
								}
								else
								{
										LaunchFailureScreen(ex);
								}
						}
						catch (Exception ex)
						{
								Log.Write(ex);
								ToolControlException error = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.RequestTools_0), null);
								Log.Write(error);
								UpdateProgress(error.Message);
								// Only attempt reverting if user isn't going to a device to do the checkout
								if (mSourceLocation.LocationType.IsDevice() && mSourceLocation.LocationType.IsValidToolHome())
								{
										RevertTools(() => LaunchFailureScreen(error));
								}
								else
								{
										LaunchFailureScreen(error);
								}
						}
				}

				/// <summary>
				/// Requests the tools back to the source, using the source as both destination and
				/// target device, with allowIssuedChild forced to true. postRevertAction runs after
				/// the revert completes.
				/// </summary>
				private void RevertTools(Action postRevertAction)
				{
						try
						{
								UpdateProgress(GUIStrings.Reverting + ": " + mTransferringLocationName + " => " + mSourceLocationName);

								mUpdatedToolIds.Clear();

								mNextStep = () =>
								{
										UpdateProgress(GUIStrings.Reverting + ": " + GUIStrings.Finished);
										postRevertAction();
								};

								AbstractToolResponsibilityGuiUpdater updater = ToolResponsibilityUpdaterFactory.GetRequestUpdater(mToolIds, mSourceLocationId, mSourceLocationId, true, mUdfCache, mLocalLocationId);

								updater.Execute(Info);

								// Without waiting, postRevertAction is called directly, so the
								// "Reverting: Finished" message set in mNextStep is not shown.
								if (!mWaitForToolUpdates)
								{
										postRevertAction();
								}
						}
						catch (ToolControlException error)
						{
								UpdateProgress(error.Message);
								LaunchFailureScreen(error);
						}
						catch (Exception ex)
						{
								Log.Write(ex);
								ToolControlException error = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.RevertTools_1), null);
								UpdateProgress(error.Message);
								LaunchFailureScreen(error);
						}
				}
				#endregion

				#region Event Handlers

				/// <summary>
				/// Example: with mToolIds {5, 7}, an event for 5 records it and shows 1/2; a repeat
				/// of 5 and an event for 9 change nothing; an event for 7 brings the count to 2 of
				/// 2 and runs mNextStep.
				/// </summary>
				private void OnToolResponsibilityUpdateEvent(int toolId)
				{
						bool refreshDropdown = false;
						bool allUpdated = false;

						lock (mUpdatedToolIds)
						{
								if (!mUpdatedToolIds.Contains(toolId) && mToolIds.Contains(toolId))
								{
										refreshDropdown = true; // only want to remove numbers from dropdown if we now for certain that it got updated.

										mUpdatedToolIds.Add(toolId);
										RefreshProgressBar(mUpdatedToolIds.Count, mToolIds.Count);

										// The callback gets a text count such as "Tools: (1)/(2)",
										// since RefreshProgressBar draws nothing while a callback
										// is set.
										mProgressCallback?.Invoke($"{GUIStrings.Tools}: ({mUpdatedToolIds.Count})/({mToolIds.Count})");

										allUpdated = mUpdatedToolIds.Count == mToolIds.Count;
								}
						}

						if (refreshDropdown && allUpdated)
						{
								// Fires only from the call that added the final distinct tool, so
								// duplicate or late events cannot run the same step twice. The
								// count is checked inside the lock, so only one call sees it
								// complete.
								mNextStep();
						}
				}

				#endregion


				/// <summary>
				/// Runs at most once per transfer and reports the exception to the completion
				/// callback. Without a progress callback it shows an error overlay; with one it
				/// calls OnFinished, which also unsubscribes from update events.
				/// </summary>
				private void LaunchFailureScreen(ToolControlException ex)
				{
						lock (mFinishedLock)
						{
								if (mFinished)
								{
										return;
								}
								mFinished = true;
						}

						UpdateProgress(GUIStrings.Transfer+": " + GUIStrings.Failed);

						mTransferCompleteCallback?.Invoke(ex);

						// making this check here because with composite data > 1, this logs into an error screen with continue/cancel. with only 1, doesn't want to do composite data yet
						if (mProgressCallback == null)
						{
								// The typed pattern variable lets overload resolution pick a
								// constructor that takes the validation exception type, where one
								// exists.
								if (ex is ToolControlValidationException e)
								{
										ErrorMessageOverlayVM errorVm = new ErrorMessageOverlayVM(e, Info);
										errorVm.Launch();
								}
								else
								{
										ErrorMessageOverlayVM errorVm = new ErrorMessageOverlayVM(ex, Info);
										errorVm.Launch();
								}
						}
						else
						{
								OnFinished();
						}
				}

				/// <summary>
				/// Sends every progress message to the optional callback before the base log.
				/// </summary>
				protected override void UpdateProgress(string update)
				{
						mProgressCallback?.Invoke(update);
						base.UpdateProgress(update);
				}

				/// <summary>
				/// The base progress bar is used only when no progress callback is set.
				/// </summary>
				protected override void RefreshProgressBar(int progressCount, int totalCount, bool stickyProgressBar = false)
				{
						if (mProgressCallback == null)
						{
								base.RefreshProgressBar(progressCount, totalCount, stickyProgressBar);
						}
				}

		}
		/// <summary>
		/// Updater that only exchanges the update with the service; local management and event
		/// firing are no-ops.
		/// </summary>
		public class ToolResponsibilityRemoteUpdater : AbstractToolResponsibilityGuiUpdater
		{
				public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolResponsibilityUpdate_0;

				public ToolResponsibilityRemoteUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb)
						: base(update, targetDeviceLocationId, udfCache, canValidateOnLocalDb) { }

				public override void ManageUpdate(Database.ChangeLogging.LogInfo logInfo, Common.EventAggregator.IEventAggregator eventAggregator, bool saveEventLogs)
				{
						// Do nothing, since ToolResponsibilityUpdater just passes data back/forth between the service and local DB
				}
				protected override void FireEvents(Common.EventAggregator.IEventAggregator eventAggregator)
				{
						// Do nothing
				}
				protected override void InternalUpdateToService(IDisplayManagerBase info)
				{
						// Sends the update with the target device location and replaces mUpdate
						// with the returned one.
						mUpdate = info.ServiceInterface.ToolResponsibilityUpdate(mUpdate, mTargetDeviceLocationId);
				}

		}
		/// <summary>
		/// A nullable localLocationId never equals an int target, so null always yields a remote
		/// updater with canValidateOnLocalDb true. Example: local 12 with target 12 gives a local
		/// updater; with target 15 it gives a remote updater with false.
		/// </summary>
		public static class ToolResponsibilityUpdaterFactory
		{
				public static AbstractToolResponsibilityGuiUpdater GetReleaseUpdater(List<int> toolIds, int targetDeviceLocationId, int adminLocationId, int transferringEmployeeId,
						bool allowIssuedChild, IUserDefinedFieldCacheProvider udfCache, int? localLocationId = null)
				{
						if (localLocationId == targetDeviceLocationId)
						{
								// Release data carries the transferring employee and the receiving
								// location; the final flag is true for the local updater and false
								// for the remote one.
								return new ToolResponsibilityLocalUpdater(new WcfToolResponsibilityUpdate(toolIds, adminLocationId, transferringEmployeeId, allowIssuedChild, true), targetDeviceLocationId, udfCache);
						}
						else
						{
								return new ToolResponsibilityRemoteUpdater(new WcfToolResponsibilityUpdate(toolIds, adminLocationId, transferringEmployeeId, allowIssuedChild, false), targetDeviceLocationId, udfCache, localLocationId == null);
						}
				}
				public static AbstractToolResponsibilityGuiUpdater GetRequestUpdater(List<int> toolIds, int destinationLocationId, int targetDeviceLocationId,
						bool allowIssuedChild, IUserDefinedFieldCacheProvider udfCache, int? localLocationId = null)
				{
						// Request data is built once and used by whichever updater is chosen.
						var updateData = new WcfToolResponsibilityUpdate(toolIds, destinationLocationId, allowIssuedChild);
						if (localLocationId == targetDeviceLocationId)
						{
								return new ToolResponsibilityLocalUpdater(updateData, targetDeviceLocationId, udfCache);
						}
						else
						{
								return new ToolResponsibilityRemoteUpdater(updateData, targetDeviceLocationId, udfCache, localLocationId == null);
						}
				}
		}
}
