/*
 * Backs the admin import screen with eight importer commands and six diagnostic report commands.
 * Each importer command is always enabled. When run, it builds a fresh importer from Info and
 * calls StartImportProcessWithPermissionsCheck, so no importer state carries from one run to the
 * next. The report commands are built in the constructor over one short-lived connection and
 * LocationTreeDb, so their enable state is fixed at construction. The work and org location
 * reports share one creator. It first asks whether deactivated locations should be included, then
 * builds the report for that one location type.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Automations;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.IssueRules;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Reports;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Importer.ToolChangeUpdater;
using ToolControlReports.Reports;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using LocalizedEnums = ToolControlSystem.LocalizedEnums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.AdminClient
{
	public class ImportSelectorVM : AbstractMainEditorVM
	{
		public string AutomationsDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_AutomationsDiagnostics}";
		public string IssueRulesDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_IssueRulesDiagnostics}";
		public string CategoriesDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_CategoriesDiagnostics}";
		public string GroupMembershipDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.ReportTypes_GroupMembershipDiagnostics}";
		/// <summary>
		/// The two location report labels use the location type's localized name, not a ReportTypes
		/// string like the other labels.
		/// </summary>
		public string WorkLocationsDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.LocationTypes_WorkLocation}";
		public string OrgLocationsDiagnosticsReportButtonText { get; } = $"{LocalizedText.GUIStrings.Report}: {LocalizedEnums.EnumStrings.LocationTypes_OrgLocation}";

		public ImportSelectorVM(IDisplayManagerInfo info) : base(info)
		{
			// Importer commands need no database access to build, so they are created before the
			// connection opens.
			ToolInstanceFieldImporterCommand = ToolInstanceFieldImporterCommandCreate();
			MkmImporterCommand = MkmImporterCommandCreate();
			MasterToolFieldImporterCommand = MasterToolFieldImporterCommandCreate();
			AutomationImporterCommand = AutomationImporterCommandCreate();
			IssueRuleImporterCommand = IssueRuleImporterCommandCreate();
			GroupMemberImporterCommand = GroupMemberImporterCommandCreate();
			EmployeeFieldImporterCommand = EmployeeFieldImporterCommandCreate();
			WorkLocationsImporterCommand = WorkLocationsImporterCommandCreate();

			// This connection exists only to build the report commands and is disposed before the
			// constructor returns.
			using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
			{
				conn.Open();
				// One LocationTreeDb serves all six report commands.
				LocationTreeDb locTreeDb = new LocationTreeDb(conn);
				AutomationsDiagnosticsReportCommand = AutomationsDiagnosticsReportCommandCreator(locTreeDb);
				GroupMembershipDiagnosticsReportCommand = GroupMembershipDiagnosticsReportCommandCreator(locTreeDb);
				IssueRulesDiagnosticsReportCommand = IssueRulesDiagnosticsReportCommandCreator(locTreeDb);
				CategoriesDiagnosticsReportCommand = CategoriesDiagnosticsReportCommandCreator(locTreeDb);
				// The work and org location reports differ only in the location type put into the
				// report and in the ConditionLocations value given to the command.
				WorkLocationsDiagnosticsReportCommand = LocationsDiagnosticsReportCommandCreator(
					locTreeDb,
					LocationTypes.WorkLocation,
					ConditionLocations.WorkLocationsDiagnosticsReport);
				OrgLocationsDiagnosticsReportCommand = LocationsDiagnosticsReportCommandCreator(
					locTreeDb,
					LocationTypes.OrgLocation,
					ConditionLocations.OrgLocationsDiagnosticsReport);
			}
		}


		//-- Operators Controls
		public ICommand ToolInstanceFieldImporterCommand { get; }
		/// <summary>
		/// Every importer command below follows this shape: CanExecute is unconditional, and each
		/// execution creates a new importer, with no permission checked in this view model.
		/// </summary>
		private ICommand ToolInstanceFieldImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ToolInstanceFieldImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new ToolInstanceFieldImporter(Info)
						.StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand MkmImporterCommand { get; }
		private ICommand MkmImporterCommandCreate()
		{
			// The Mkm command reports errors under
			// ConditionLocations.MasterKitManifestToolFieldImporter.
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.MasterKitManifestToolFieldImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new MasterKitManifestToolFieldImporter(Info)
						.StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand MasterToolFieldImporterCommand { get; }
		private ICommand MasterToolFieldImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.MasterToolImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new MasterToolFieldImporter(Info).StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand AutomationImporterCommand { get; }
		private ICommand AutomationImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.AutomationImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new AutomationImporter(Info).StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand AutomationsDiagnosticsReportCommand { get; }
		/// <summary>
		/// Like the other diagnostics creators in this class, this passes ROOT_LOCATION_ID to
		/// CreateReportCommand, and the report factory receives only the connection string.
		/// </summary>
		private ICommand AutomationsDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
		{
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.AutomationsDiagnostics,
				ConditionLocations.CreateAutomationsDiagnosticsReport,
				() => AutomationsDiagnosticsReport.CreateDiagnosticReport(Info.DbConnectionString),
				EventLog.ROOT_LOCATION_ID);
		}

		public ICommand IssueRuleImporterCommand { get; }
		private ICommand IssueRuleImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.IssueRuleImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new IssueRuleImporter(Info)
						.StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand IssueRulesDiagnosticsReportCommand { get; }
		private ICommand IssueRulesDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
		{
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.IssueRulesDiagnostics,
				ConditionLocations.CreateIssueRulesDiagnosticsReport,
				() => IssueRulesDiagnosticsReport.CreateDiagnosticReport(Info.DbConnectionString),
				EventLog.ROOT_LOCATION_ID);
		}
		public ICommand CategoriesDiagnosticsReportCommand { get; }
		private ICommand CategoriesDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
		{
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.CategoriesDiagnostics,
				ConditionLocations.CreateCategoriesDiagnosticsReport,
				() => CategoriesDiagnosticReport.CreateDiagnosticReport(Info.DbConnectionString),
				EventLog.ROOT_LOCATION_ID);
		}
		public ICommand GroupMemberImporterCommand { get; }
		private ICommand GroupMemberImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.GroupMemberImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new GroupMemberImporter(Info).StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand GroupMembershipDiagnosticsReportCommand { get; }
		private ICommand GroupMembershipDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
		{
			// The error condition location here is CreateGroupsMemberDiagnosticsReport, which is
			// named differently from the report type.
			return ReportHelpers.CreateReportCommand(
				Info,
				locTreeDb,
				ReportTypes.GroupMembershipDiagnostics,
				ConditionLocations.CreateGroupsMemberDiagnosticsReport,
				() => GroupMembershipDiagnosticsReport.CreateDiagnosticReport(Info.DbConnectionString),
				EventLog.ROOT_LOCATION_ID);
		}
		public ICommand EmployeeFieldImporterCommand { get; }
		private ICommand EmployeeFieldImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.EmployeeFieldImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new EmployeeFieldImporter(Info).StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand WorkLocationsImporterCommand { get; }
		private ICommand WorkLocationsImporterCommandCreate()
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.WorkLocationImporter)
				{
					CanExecuteDelegate = x => true,
					ExecuteDelegate = x => new WorkLocationImporter(Info)
						.StartImportProcessWithPermissionsCheck()
				};
		}
		public ICommand WorkLocationsDiagnosticsReportCommand { get; }
		public ICommand OrgLocationsDiagnosticsReportCommand { get; }
		/// <summary>
		/// Called once per location type. canExecute is evaluated here, while locTreeDb's
		/// connection is still open, and captured, so both commands keep the value from
		/// construction.
		/// </summary>
		private ICommand LocationsDiagnosticsReportCommandCreator(
			LocationTreeDb locTreeDb,
			LocationTypes locationType,
			ConditionLocations location)
		{
			// Both location reports are gated by the single LocationsDiagnostics report type, so a
			// user can run either both or neither.
			bool canExecute = ReportHelpers.CanRunReport(
				Info,
				locTreeDb,
				ReportTypes.LocationsDiagnostics,
				EventLog.ROOT_LOCATION_ID);

			// A local function used as the command's ExecuteDelegate. It only opens a
			// DialogOverlayVM with the include-deactivated prompt; the report is built later, in
			// the callback that receives the answer.
			void Execute(object x) =>
				new DialogOverlayVM(
						LocalizedText.GUIStrings.IncludeDeactivatedLocationsPrompt,
						Info,
						includeDeactivated =>
						{
							// The list holds only this command's type, e.g. the org command passes
							// [OrgLocation]. includeDeactivated is the dialog's answer, and the
							// finished report is handed to ReportHelpers.LaunchReport.
							ReportHelpers.LaunchReport(
								Info,
								LocationsDiagnosticReport.CreateDiagnosticReport(Info.DbConnectionString,
									new List<LocationTypes> {locationType}, includeDeactivated));
						})
					.Launch();

			// location tells the two commands apart, e.g. WorkLocationsDiagnosticsReport for the
			// work location command.
			return new AdvancedCommand(Info.ErrorHandlerFactory, location)
			{
				CanExecuteDelegate = x => canExecute,
				ExecuteDelegate = Execute,
			};
		}

		//-- Abstract Implementations

		protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
		{
			throw new System.NotImplementedException();
		}
		public override void CreateNewItem(System.Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
		{
			throw new System.NotImplementedException();
		}
		
		/// <summary>
		/// Passes null as the update, since this screen has nothing to save.
		/// </summary>
		public override void GetUpdate(System.Action<IGuiUpdaterManager> callback)
		{
			callback(null);
		}
		public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
		{
			throw new System.NotImplementedException();
		}
	}
}
