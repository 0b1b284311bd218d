/*
 * Handles badge log-in for the device in three ways. The portal checker sends secondary badge
 * reader scans to a front door unlock event instead of the normal log-in broadcast. The service
 * checker validates a badge through the service interface behind a please-wait screen, and plays
 * an access-denied sound on any missing result. The state manager overrides steps of the log-in
 * sequence: issued-tool lockout, biometrics and work location. Each step ends by calling
 * AdvanceLogInProcess, directly or through a callback, and passes a condition code on the denied
 * or cancelled paths; the manager also reads banner text from the local database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace ToolControlDevice.Login
{
	public class LogInPermissionCheckerPortal : GuiShared.Device.Login.LogInPermissionCheckerDb
	{
		public LogInPermissionCheckerPortal(GuiShared.IDeviceInfoBase info, GuiShared.Device.Login.LogInScanRouteRequest initialBlockingRequest = null)
			: base(info, initialBlockingRequest, false)
		{ }

		protected override void BroadcastLogInEvent(GuiShared.UserScanData request, ToolControlSystem.Wcf.WcfEmployee employee)
		{
			// Only scans from the secondary badge reader are diverted, publishing the employee to
			// the front door unlock event; every other source takes the base broadcast.
			if (request.ScanSource == ToolControlSystem.Enums.UserScanSources.BadgeReaderSecondary)
				mInfo.EventManager.GetEvent<GuiShared.Events.FrontDoorUnlockRequestEvent>().Publish(employee);
			else
				base.BroadcastLogInEvent(request, employee);
		}
	}

	public class LogInPermissionCheckerService : GuiShared.Device.Login.AbstractLogInPermissionChecker
	{
		private LogInPermissionCheckerService(GuiShared.IDeviceInfoBase info, GuiShared.Device.Login.LogInScanRouteRequest initialBlockingRequest = null)
			: base(info, initialBlockingRequest)
		{ }

		protected override void CheckLogInRequest(GuiShared.UserScanData request)
		{
			// The service attempt runs as the please-wait view model's action, so the Downloading
			// screen stays up while the service call is in progress.
			new GuiShared.ViewModels.PleaseWaitVM(() => LogInAttemptService(request),
				ToolControlSystem.LocalizedText.GUIStrings.Downloading, mInfo, ToolControlSystem.Enums.ConditionLocations.DropOffDeviceLogIn).Launch();
		}

		private void LogInAttemptService(GuiShared.UserScanData request)
		{
			// Without a service interface no lookup is possible, so the attempt ends with a denied
			// sound that says a service connection is required.
			if (mInfo.ServiceInterface == null)
			{
				Common.Log.Write(Common.Log.Type.Error, "No service interface available to check log in request");
				mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDenied, ToolControlSystem.LocalizedText.GUIStrings.ServiceConnectionRequired));
				return;
			}

			// The badge scan value is sent as a Badge credential with a null third argument; the
			// wrapper reports failures under the drop-off log-in location, and a null result is
			// treated as a failed attempt.
			var serviceData = mInfo.ServiceWrapper.TryServiceOp_Exception(
				ToolControlSystem.Enums.ConditionLocations.DropOffDeviceLogIn,
				() => mInfo.ServiceInterface.LogIn(ToolControlSystem.Enums.AuthenticationCredentialTypes.Badge, request.ScanValue, null));

			if (serviceData == null)
			{
				Common.Log.Write($"Badge {request.ScanValue} from {request.ScanSource} returned null from service interface log in attempt");
				mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDenied));
				return;
			}

			var serviceEmployee = serviceData.Employee;
			// A response that has no employee is also denied, so BroadcastLogInEvent is reached
			// only with a non-null employee.
			if (serviceEmployee == null)
			{
				Common.Log.Write(Common.Log.Type.Warning, "Service returned null employee in log in information");
				mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDenied));
				return;
			}

			BroadcastLogInEvent(request, serviceEmployee);
		}
	}

	public class LogInStateManagerDb : AbstractLogInStateManager
	{
		public LogInStateManagerDb(IDeviceInfo info, GuiShared.Device.Hardware.Interfaces.IMainHwInterface hw)
			: base(info, hw)
		{ }

		protected override void IssuedToolLockOutCheck()
		{
			// The lockout applies only to RFID cabinets whose lockout mode is not Off, and never
			// to users holding the lockout override permission.
			if (mInfo.DeviceLocation.LocationType != ToolControlSystem.Enums.LocationTypes.RfidCabinet ||
				mInfo.DeviceConfig.IssuedToolLockOut == ToolControlSystem.Enums.IssuedToolLockOutMode.Off || mLoginPermissions[(int)GuiShared.Device.Hardware.Interfaces.LoginPermissionType.IssuedToolsLockoutOverride])
			{
				AdvanceLogInProcess();
				return;
			}

			List<ToolControlSystem.Wcf.WcfToolDisplay> issuedToDifferentDevice;
			using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				connection.Open();
				var dbGetter = new Database.Getters.WcfToolDisplayGetter(connection, mInfo.UserDefinedFieldCache);
				// If the local database lists any tool issued to this employee, log-in continues
				// without asking the service.
				var issuedFromHere = dbGetter.FilterByIssuedToEmployee(mLogInData.Employee.Id);
				if (issuedFromHere.Count > 0)
				{
					AdvanceLogInProcess();
					return;
				}
			}

			// When the device's tool already has DeviceOffline status, the service query is
			// skipped and the offline rules decide.
			if (GuiShared.DeviceStatusHelper.HasStatus(mInfo, mInfo.Device.ToolId.Value, ToolControlSystem.Enums.ToolStatuses.DeviceOffline))
			{
				ProcessOfflineState(ToolControlSystem.Enums.ConditionCodes.LmdToolsAreOffline);
				return;
			}

			issuedToDifferentDevice = new List<ToolControlSystem.Wcf.WcfToolDisplay>();
			try
			{
				issuedToDifferentDevice = new GuiShared.ServiceInterface.DbSyncer(mInfo).StreamWcfToolDisplay_IssuedToolLockOut(mLogInData.Employee.Id);
			}
			catch (ToolControlSystem.ToolControlException ex)
			{
				Common.Log.Write(ex);
				ProcessOfflineState(ex.Condition.Condition);
				return;
			}
			catch (Exception ex)
			{
				Common.Log.Write(ex);
				ProcessOfflineState(ToolControlSystem.Enums.ConditionCodes.ExceptionCaughtMessageBoxShown);
				return;
			}

			if (issuedToDifferentDevice.Count == 0)
			{
				AdvanceLogInProcess();
				return;
			}

			// From here access is denied. Log-in moves on, as cancelled, only after the user
			// acknowledges the tool list.
			Common.Log.Write($"Employee {mLogInData.Employee.Id} ({mLogInData.Employee.DisplayName}) denied access due to issued tools from another device");
			mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.AccessLogBuilder.AccessDeniedIssuedToolLockOut(mInfo.EventInfo,
				mLogInData.Employee.Id, description: ToolControlSystem.LocalizedText.GUIStrings.IssuedToolLockOut));

			mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(ToolControlSystem.Enums.SoundFiles.AccessDeniedToolsOut));
			new ToolControlGUI.Tools.ToolListInformationVM(mInfo, ToolControlSystem.LocalizedText.GUIStrings.AccessDeniedToolsOut, issuedToDifferentDevice, () => OnCancelAcknowledged()).Launch();
		}

		/// <summary>
		/// Called when issued tools could not be checked. Normal mode lets the employee in anyway;
		/// any other mode records the denial.
		/// </summary>
		private void ProcessOfflineState(ToolControlSystem.Enums.ConditionCodes conditionCode)
		{
			if (mInfo.DeviceConfig.IssuedToolLockOut == ToolControlSystem.Enums.IssuedToolLockOutMode.Normal)
			{
				Common.Log.Write($"Employee {mLogInData.Employee.Id} ({mLogInData.Employee.DisplayName}) allowed access due to device being offline and issuedToolLockOut mode being normal");
				AdvanceLogInProcess();
				return;
			}

			mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.AccessLogBuilder.AccessDeniedIssuedToolLockOut(mInfo.EventInfo,
				mLogInData.Employee.Id, description: $"{ToolControlSystem.LocalizedText.GUIStrings.DevicesOffline} ({(int)conditionCode})"));
			mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(
				ToolControlSystem.Enums.SoundFiles.EquipmentError, $"{ToolControlSystem.Enums.SoundFiles.AccessDenied}. {ToolControlSystem.LocalizedText.GUIStrings.DevicesOffline}"));
			// Log-in always advances with LmdToolsAreOffline here; the specific incoming code is
			// kept only in the event log description.
			AdvanceLogInProcess(ToolControlSystem.Enums.ConditionCodes.LmdToolsAreOffline);
			Common.Log.Write($"Employee {mLogInData.Employee.Id} ({mLogInData.Employee.DisplayName}) denied access due to service error attempting to check for issued tools");
		}

		private void OnCancelAcknowledged() => AdvanceLogInProcess(ToolControlSystem.Enums.ConditionCodes.ProcessCancelled);

		protected override void BiometricCheck()
		{
			// Without the BioInformationRequest permission, the step reports that biometrics is
			// not implemented and cancels the log-in. With it, log-in simply advances.
			if (!mLoginPermissions[(int)GuiShared.Device.Hardware.Interfaces.LoginPermissionType.BioInformationRequest])
			{
				mInfo.EventManager.GetEvent<GuiShared.Events.SoundRequestEvent>().Publish(new GuiShared.SoundInfo(ToolControlSystem.Enums.SoundFiles.EquipmentError, "Biometrics is not implemented"));
				AdvanceLogInProcess(ToolControlSystem.Enums.ConditionCodes.ProcessCancelled);
				return;
			}

			AdvanceLogInProcess();
		}

		private void OnBiometricResponse()
		{ }

		protected override (string, double?) GetBannerText()
		{
			using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				connection.Open();
				var serviceParameters = new Database.Update.ServiceParametersDb(connection).GetServiceParameters();
				// If no service parameters are stored, the null-conditional operators give (null,
				// null).
				return (serviceParameters?.DeviceBanner, serviceParameters?.DeviceBannerFontSize);
			}
		}

		protected override void WorkLocationCheck()
		{
			// The manager answers through OnWorkLocationSelectResponse, so log-in advances only
			// when that callback runs.
			new ToolControlGUI.Locations.WorkLocations.WorkLocationSelectManager(mInfo, mInfo.DeviceLocation.Id, mLogInData.Employee, mInfo.EventInfo.DeviceParentLocationId,
				OnWorkLocationSelectResponse, true);
		}

		private void OnWorkLocationSelectResponse(ToolControlSystem.Wcf.WcfEmployee employee, int? workLocationParentId, ToolControlSystem.Wcf.WcfLocation workLocation, ToolControlSystem.Wcf.WcfLocationGeneric locationGeneric, string workOrder)
		{
			// A null employee means the selection was cancelled.
			if (employee == null)
				AdvanceLogInProcess(ToolControlSystem.Enums.ConditionCodes.ProcessCancelled);
			else
			{
				// The choices are stored on the log-in data before advancing so that later steps
				// can read them.
				mLogInData.WorkLocation = workLocation;
				mLogInData.LocationGeneric = locationGeneric;
				mLogInData.WorkOrder = workOrder;
				mLogInData.WorkLocationParentId = workLocationParentId;
				AdvanceLogInProcess();
			}
		}
	}
}
