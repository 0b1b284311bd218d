/*
 * Device-side tool list that tracks which tools still need verification and reacts to login,
 * logout, toolbox drawer processing and other-users return events. The constructor builds the
 * status-edit command, refreshes once, then subscribes four handlers, and Dispose unsubscribes the
 * same four. The handlers share verification state: the drawers with unconfirmed returns,
 * pre-verified tool IDs and other users' pending returns. Each handler updates that state and then
 * calls Refresh. Refresh sets the device alert flag before the base refresh, and the base refresh
 * feeds VerifyCountGet and the on-demand candidate lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Locker;
using static ToolControlDevice.Hardware.Locker.Events;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlGUI.Tools.Verifications;
using ToolControlOperations;
using ToolControlSystem.Enums;
using static ToolControlDevice.Events;

namespace ToolControlDevice.Tools
{
	public class ToolListDeviceVM : AbstractToolDisplayListVM, IToolListDeviceVM
	{
		#region Fields

		private readonly IDeviceInfo mDeviceInfo;
		/// <summary>
		/// Kept equal to the size of mDrawersWithPendingUnconfirmedToolsList, so each pending
		/// drawer adds one to the verify count; it is also compared with the list size to detect a
		/// change.
		/// </summary>
		private int mAlternativeNeedsConfirmCount;
		/// <summary>
		/// Replaced as a whole by each other-users return event, and reset to null on logout.
		/// </summary>
		private List<int> mPendingReturnsForOtherUsersRequiringVerification;
		/// <summary>
		/// Holds toolbox drawers whose last processing left returns unconfirmed, with no
		/// duplicates.
		/// </summary>
		private readonly List<int> mDrawersWithPendingUnconfirmedToolsList = new List<int>();
		/// <summary>
		/// Holds tool IDs confirmed as being issued through on-demand RFID verification, and is
		/// cleared on logout.
		/// </summary>
		private readonly List<int> mPreVerifiedToolIds = new List<int>();
		#endregion

		#region Constructors

		public ToolListDeviceVM(IDeviceInfo info)
			: base(info, info.SessionEmployee, info.DeviceLocation.Id, true)
		{
			mDeviceInfo = info;

			EditInstanceStatusCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.ToolControlDevice_Tools_ToolList_Device_VM_ToolListDeviceVM_1503, HandlerType.DisplayOverlay, true)
			{
				CanExecuteDelegate = x => mInfo.IsEmployeeLoggedIn,
				ExecuteDelegate = EditInstanceStatusCommandExecute
			};

			// Runs before the subscriptions below, so the list is built for the session employee
			// before any event handler can refresh it.
			Refresh();

			// The login and logout handlers run on a background thread, while the two later
			// subscriptions use the default thread option.
			mInfo.EventManager.GetEvent<LogOutCompleteEvent>().Subscribe(OnUserLogOutEvent, ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<LogInCompleteEvent>().Subscribe(OnUserLogInEvent, ThreadOption.BackgroundThread, true);

			mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionDataProcessingCompleteEvent, true);

			mInfo.EventManager.GetEvent<ReturnVerificationNeededForOtherUsersToolsEvent>().Subscribe(OnReturnVerificationNeededForOtherUsersToolsEvent, true);
		}
		#endregion

		#region Public Methods

		public override void Dispose()
		{
			base.Dispose();
			mInfo.EventManager.GetEvent<LogOutCompleteEvent>().Unsubscribe(OnUserLogOutEvent);
			mInfo.EventManager.GetEvent<LogInCompleteEvent>().Unsubscribe(OnUserLogInEvent);
			mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionDataProcessingCompleteEvent);
			mInfo.EventManager.GetEvent<ReturnVerificationNeededForOtherUsersToolsEvent>().Unsubscribe(OnReturnVerificationNeededForOtherUsersToolsEvent);
		}

		public ICommand EditInstanceStatusCommand { get; }
		#endregion

		#region Overridden Methods

		protected void EditInstanceStatusCommandExecute(object selectedItem)
		{
			// Null or non-ToolDisplay selections are ignored.
			if (!(selectedItem is ToolDisplay toolToEdit))
			{
				return;
			}

			toolToEdit.LaunchQuickStatusEditor(mInfo);
		}

		protected override void EditInstanceCommandExecute(object selectedItem)
		{
			// Makes the selection the current item of ToolsView on the UI thread before the
			// overlay is given ToolsView.
			ThreadHelper.MoveCurrentToOnUIThread(ToolsView, selectedItem);
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolControlDevice_Tools_ToolList_Device_VM_ToolListDeviceVM_247, mInfo, () => new CommitToolOverlayDeviceVM(mDeviceInfo, mDeviceInfo.SessionEmployee, ToolsView).Launch());
		}

		protected override void HandleOnDemandConfirmVerificationRequest()
		{
			// Only RFID cabinets publish a request, carrying the candidates, the shown employee
			// and a results callback; other location types do nothing.
			if (mDeviceInfo.DeviceLocation.LocationType == LocationTypes.RfidCabinet)
			{
				mInfo.EventManager.GetEvent<OnDemandConfirmVerificationRequestEvent>()
					.Publish(new Tuple<List<ToolDisplay>, int?, Action<List<VerificationRequest>>>(VerificationOnDemandCandidates().ToList(), GetShownEmployeeId(), HandleOnDemandConfirmVerificationResults));
			}
		}

		private void HandleOnDemandConfirmVerificationResults(List<VerificationRequest> requestResults)
		{
			// Keeps results that are verified (a null Verified counts as false) and of type
			// BeingIssued, skipping IDs already stored.
			mPreVerifiedToolIds.AddRange(requestResults.Where(r => r.Verified.GetValueOrDefault() && r.RequestType == VerificationType.BeingIssued && !mPreVerifiedToolIds.Contains(r.ToolId)).Select(r => r.ToolId));
			Refresh();
		}

		protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
		{
			// With no filter mode or when not showing the current user, the search is not limited to
			// an employee.
			new ToolSearchAtDeviceVM(Tools, mDeviceInfo, mode, mode == FilterInventoryPreActivateModes.NoFilter || !ShowCurrentUser ? (int?)null : Employee.Id, Employee).Launch();
		}

		private void OnUserLogOutEvent(object item)
		{
			// Logout returns to the session employee and clears all verification state; the count
			// is set from the emptied list, so it becomes 0.
			Employee = mDeviceInfo.SessionEmployee;
			mDrawersWithPendingUnconfirmedToolsList.Clear();
			mAlternativeNeedsConfirmCount = mDrawersWithPendingUnconfirmedToolsList.Count;
			mPreVerifiedToolIds.Clear();
			mPendingReturnsForOtherUsersRequiringVerification = null;
			ShowCurrentUser = false;
			Refresh(mDisplayCacheInvalid);
		}

		private void OnUserLogInEvent(object item)
		{
			Employee = mDeviceInfo.SessionEmployee;
			ShowCurrentUser = true;
			Refresh();
		}

		private void OnToolDetectionDataProcessingCompleteEvent(ToolBoxDrawerProcessingCompleteEventData data)
		{
			if (data != null && data.IsToolbox)
			{
				if (data.AllReturnsConfirmedForDrawer)
				{
					// Removing a drawer that is not in the list does nothing.
					mDrawersWithPendingUnconfirmedToolsList.Remove(data.Drawer);
				}
				else
				{
					if (!mDrawersWithPendingUnconfirmedToolsList.Contains(data.Drawer))
					{
						mDrawersWithPendingUnconfirmedToolsList.Add(data.Drawer);
					}
				}

				// Refreshes only when the count changes. For example, with drawer 2 pending,
				// drawer 5 unconfirmed takes the count from 1 to 2 and refreshes, but a repeat
				// report for drawer 5 leaves 2 and does not refresh.
				if (mAlternativeNeedsConfirmCount != mDrawersWithPendingUnconfirmedToolsList.Count)
				{
					mAlternativeNeedsConfirmCount = mDrawersWithPendingUnconfirmedToolsList.Count;
					Refresh();
				}
			}
		}

		private void OnReturnVerificationNeededForOtherUsersToolsEvent(List<int> toolIds)
		{
			// Stores the given list itself rather than merging it with earlier IDs.
			mPendingReturnsForOtherUsersRequiringVerification = toolIds;
			Refresh();
		}

		protected override void LaunchConfirmVerifyWizard()
		{
			// Optical toolboxes never launch the confirm/verify wizard.
			if (mDeviceInfo.DeviceLocation.LocationType != LocationTypes.OpticalToolBox)
			{
				base.LaunchConfirmVerifyWizard();
			}
		}

		protected override void Refresh(bool rebuildList = false)
		{
			// Requires Device.ToolId to have a value.
			AllUsersStats.DeviceHasAlerts = DeviceStatusHelper.IsDeviceStatusAlerted(mInfo, mDeviceInfo.Device.ToolId.Value);
			base.Refresh(rebuildList);
		}

		protected override int VerifyCountGet(int? employeeId)
		{
			// Adds the pending-drawer count to the number of distinct IDs among tools needing
			// verification and on-demand candidates. With 1 drawer, needs-verification tools A and
			// B, and candidates B and C, the result is 1 + 3 = 4.
			return mAlternativeNeedsConfirmCount + Tools.Where(t =>
			{
				var ts = t.GetToolStatusDisplay(ToolStatuses.NeedsVerification);
				// A null employeeId counts active NeedsVerification statuses for every employee.
				return ts?.IsActive == true && (employeeId == null || employeeId.Equals(ts?.ToolStatus.EmployeeID));
			}).Concat(VerificationOnDemandCandidates(employeeId)).Select(t =>t.Id).Distinct().Count();
		}

		protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
		{
			// Someone counts as logged in whenever Employee is not the locked default.
			return GetVerificationOnDemandCandidates(mDeviceInfo.DeviceLocation.LocationType, Tools, employeeId, Employee.Id != EmployeeDefaults.EmployeeLocked.Id, mPreVerifiedToolIds, mPendingReturnsForOtherUsersRequiringVerification);
		}

		public static IEnumerable<ToolDisplay> GetVerificationOnDemandCandidates(LocationTypes locationType, ObservableCollectionRange<ToolDisplay> allTools,
			int? targetEmployeeId, bool isEmployeeLoggedIn, List<int> preVerifiedToolIdList, List<int> pendingReturnsForOtherUsersRequiringVerificationIdList)
		{
			switch (locationType)
			{
				case LocationTypes.OpticalToolBox:
				{
					// Preverify return candidates need a logged-in user and PocketInfo, while
					// previously declined issue or return candidates qualify regardless of login.
					return allTools.Where(t => (isEmployeeLoggedIn && t.IsVerificationPreverifyReturnCandidate(targetEmployeeId) && t.PocketInfo != null)
                        || t.IsVerificationPreviouslyDeclinedIssueCandidate(targetEmployeeId)
                        || t.IsVerificationPreviouslyDeclinedReturnCandidate(targetEmployeeId));
				}
				case LocationTypes.RfidCabinet:
				{
					return allTools.OnDemandVerificationCandidates_Locker(targetEmployeeId, isEmployeeLoggedIn, preVerifiedToolIdList, pendingReturnsForOtherUsersRequiringVerificationIdList);
				}
				// These location types have no on-demand candidates.
				case LocationTypes.LockerHub:
				case LocationTypes.Portal:
				case LocationTypes.RotaryTambour:
				{
					return new List<ToolDisplay>();
				}
				// Listed locations throw NotSupportedException, and any unlisted value throws
				// NotImplementedException.
				case LocationTypes.OrgLocation:
				case LocationTypes.WorkLocation:
				case LocationTypes.ToolCrib:
				case LocationTypes.ToolCribSub:
				case LocationTypes.KeylessEntry:
				{
					throw new NotSupportedException(locationType.ToString());
				}
				default:
				{
					throw new NotImplementedException(locationType.ToString());
				}
			}
		}

		protected override void LaunchDeviceStatus()
		{
			// Uses CurrentEmployee, while the list itself uses SessionEmployee.
			new CommitToolOverlayVM(mInfo, mDeviceInfo.CurrentEmployee, mDeviceInfo.Device.ToolId, false, true).Launch();
		}

		#endregion
	}
}
