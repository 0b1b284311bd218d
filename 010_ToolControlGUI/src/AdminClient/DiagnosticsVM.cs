/*
 * Backs the admin diagnostics screen with commands that open the service-log overlay, open webcam
 * diagnostics and build four diagnostic reports. The constructor opens one database connection and
 * uses a single LocationTreeDb for two jobs. It checks the TransferFiles permission for the
 * service-log command, and it builds every report command through ReportHelpers. The connection is
 * then disposed, so each enable state is computed once, when the view model is created. GetUpdate
 * hands back null because the screen edits nothing.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;
using ToolControlReports.Reports;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient
{
	public class DiagnosticsVM : AbstractMainEditorVM
	{
		public string CameraDiagnosticsButtonText { get; } = $"{LocalizedText.GUIStrings.Diagnostics}: {LocalizedText.GUIStrings.Camera}";
		public string PendingUpdatesReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_PendingUpdate}";
		public string NotificationsDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_NotificationDiagnostics}";
		public string ReportsDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_ReportsDiagnostics}";
		public string DefaultToolsDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_DefaultToolsDiagnostics}";

		public DiagnosticsVM(IDisplayManagerInfo info) : base(info)
		{
			// Captured by the ServiceLogsCommand lambda, so the permission result is fixed for
			// this instance's lifetime; a changed permission shows up only in a new DiagnosticsVM.
			bool serviceLogsCommandCanExecute;
			// locTreeDb is usable only while this connection is open, so every creator that takes
			// it has to be called inside this block.
			using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
			{
				conn.Open();
				LocationTreeDb locTreeDb = new LocationTreeDb(conn);
				// Checked for the current employee at the root location; the service-log command
				// is enabled only when this returns true.
				serviceLogsCommandCanExecute = locTreeDb.PermissionCheck(
					info.CurrentEmployee.Id,
					EventLog.ROOT_LOCATION_ID,
					Permissions.TransferFiles);

				PendingUpdatesReportCommand = PendingUpdatesReportCommandCreator(locTreeDb);
				NotificationsDiagnosticsReportCommand = NotificationsDiagnosticsCommandCreator(locTreeDb);
				ReportsDiagnosticsReportCommand = ReportsDiagnosticsReportCommandCreator(locTreeDb);
				DefaultToolsDiagnosticsReportCommand = DefaultToolsDiagnosticsReportCommandCreator(locTreeDb);
			}

			ServiceLogsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayInfo)
				{
					CanExecuteDelegate = x => serviceLogsCommandCanExecute,
					ExecuteDelegate = x => ServiceLogsCommandExecute()
				};

			// Always enabled, because this view model does no permission check before opening
			// webcam diagnostics.
			CameraDiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.NotificationConsumerInfo)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CameraDiagnosticsCommandExecute()
			};
		}

		//-- Diagnostics Controls

		public ICommand ServiceLogsCommand { get; }
		private void ServiceLogsCommandExecute()
		{
			new DiagnosticsOverlayVM(Info).Launch();
		}
		public ICommand CameraDiagnosticsCommand { get; }
		private void CameraDiagnosticsCommandExecute()
		{
			new WebCameraDiagnosticsVM(Info).Launch();
		}
		public ICommand PendingUpdatesReportCommand { get; }
		/// <summary>
		/// Unlike the two creators further down, this passes no ROOT_LOCATION_ID to
		/// CreateReportCommand; the report factory gets the current location's id instead.
		/// </summary>
		private ICommand PendingUpdatesReportCommandCreator(LocationTreeDb locTreeDb)
		{
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.PendingUpdate,
				ConditionLocations.CreatePendingUpdatesReport,
				() => PendingUpdateReport.CreateServiceDiagnosticReport(Info.DbConnectionString, Info.CurrentLocation.Id));
		}
		public ICommand NotificationsDiagnosticsReportCommand { get; }
		/// <summary>
		/// Same shape as the pending-updates creator: the report factory also receives
		/// Info.CurrentLocation.Id, and no root id goes to CreateReportCommand.
		/// </summary>
		private ICommand NotificationsDiagnosticsCommandCreator(LocationTreeDb locTreeDb)
		{
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.NotificationDiagnostics,
				ConditionLocations.CreateNotificationsDiagnosticsReport,
				() => NotificationsDiagnosticReport.CreateDiagnosticReport(Info.DbConnectionString, Info.CurrentLocation.Id));
		}
		public ICommand ReportsDiagnosticsReportCommand { get; }
		private ICommand ReportsDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
		{
			// This report factory takes only the connection string, and ROOT_LOCATION_ID goes to
			// CreateReportCommand instead.
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.ReportsDiagnostics,
				ConditionLocations.CreateReportsDiagnosticReport,
				() => ReportsDiagnosticReports.CreateDiagnosticReport(Info.DbConnectionString),
				EventLog.ROOT_LOCATION_ID);
		}
		public ICommand DefaultToolsDiagnosticsReportCommand { get; }
		private ICommand DefaultToolsDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
		{
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.DefaultToolsDiagnostics,
				ConditionLocations.CreateDefaultToolsDiagnosticReport,
				() => DefaultToolsDiagnosticReport.CreateDiagnosticReport(Info.DbConnectionString),
				EventLog.ROOT_LOCATION_ID);
		}

		//-- Abstract Implementations

		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			throw new NotImplementedException();
		}

		public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			throw new NotImplementedException();
		}

		public override void GetUpdate(Action<IGuiUpdaterManager> callback)
		{
			// Passes null as the update, since this screen has nothing to save.
			callback(null);
		}
		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			throw new NotImplementedException();
		}
	}
}
