using Database;
using Database.Getters;
using Database.Update;
using Database.Validators;
using GuiShared;
using GuiShared.Device.Employees;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Employees
{
	public class EmployeeEditMenu : AbstractMenuVM
	{
		private IDeviceInfo mInfo;
		private bool[] mPermissionsForTargetEmployee;

		private WcfEmployee mTargetEmployee;
		private readonly Action mCallback;

		public EmployeeEditMenu(IDeviceInfo info, Action callback, WcfEmployee targetEmployee = null) : base(info, $"{GUIStrings.Editing}: {targetEmployee?.DisplayName}")
		{
			mTargetEmployee = targetEmployee;
			mCallback = callback;
			mInfo = info;

			IdCard = new EmployeeIdCardVM(info, null);

			ChangeTargetEmployeeCommand = Info.CommandFactory.Create(x => PromptForEmployeeSelect(), ConditionLocations.EmployeeEditMenuChangeEmployeeSelect);

			mMenuOptionsCollection.Add(new MainMenuItem($"{GUIStrings.Change}: {GUIStrings.EmployeeBadge}",
				ConstructEditCommand(() => EditEmployeeBadge(true), ConditionLocations.EmployeeEditMenuChangeBadge, Permissions.WriteEmployee)));

			mMenuOptionsCollection.Add(new MainMenuItem($"{GUIStrings.Change}: {GUIStrings.EmployeeTemporaryBadge}",
				ConstructEditCommand(() => EditEmployeeBadge(false), ConditionLocations.EmployeeEditMenuChangeTempBadge, Permissions.WriteTempBadge)));

			NumButtonRows = mMenuOptionsCollection.Count;
			NumButtonCols = 1;
		}

		/// <summary>
		/// Permissions for the target employee
		/// </summary>
		public bool[] PermissionsForTargetEmployee
		{
			get => mPermissionsForTargetEmployee;
			set
			{
				mPermissionsForTargetEmployee = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// A card to represent the selected employee
		/// </summary>
		public EmployeeIdCardVM IdCard { get; private set; }

		/// <summary>
		/// Command to open the employee selection prompt
		/// </summary>
		public ICommand ChangeTargetEmployeeCommand { get;}

		/// <summary>
		/// Number of rows of menu buttons
		/// </summary>
		public int NumButtonRows { get; }

		/// <summary>
		/// Number of columns of menu buttons
		/// </summary>
		public int NumButtonCols { get; }

		/// <inheritdoc />
		public override void Activate()
		{
			if (mTargetEmployee is null)
			{
				// With no target employee, the selector opens first, so the edit commands stay
				// disabled until permissions are loaded.
				PromptForEmployeeSelect();
			}
			base.Activate();
		}

		/// <summary>
		/// Constructs a command to execute to prompt for the selected setting editing
		/// Places the command in a subscription event handler to retry permission if employee is changed
		/// </summary>
		protected ICommand ConstructEditCommand(Action editAction, ConditionLocations location, Permissions requiredPermission)
		{
			// The command's CanExecute is tied to PermissionsForTargetEmployee, so it is disabled
			// until an employee is chosen and is rechecked each time the permissions change.
			return Info.CommandFactory.Create(x => editAction(), this, x => x.PermissionsForTargetEmployee,
				x => x != null && x[(int) requiredPermission], location);
		}

		/// <summary>
		/// Prompts a new view to select an employee to edit
		/// </summary>
		private void PromptForEmployeeSelect()
		{
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeEditMenuSelectEmployeeLoad, Info, () =>
			{
				var allEmployees = GetActiveEmployeesViewableByLoggedInEmployee()
					.OrderBy(e => e.DisplayName)
					.Select(e => new SelectableScreenObject(e))
					.ToList();

				new MultiItemSelectFiltersVM(mInfo, GUIStrings.Select + ": " + GUIStrings.Employee, allEmployees,
					OnEmployeeSelected, ConditionLocations.EmployeeEditMenuSelectEmployeePrompt, true).Launch();
			});
		}

		/// <summary>
		/// Load active employees that the currently logged in employee is allowed to view.
		/// </summary>
		private List<WcfEmployee> GetActiveEmployeesViewableByLoggedInEmployee()
		{
			var result = new List<WcfEmployee>();

			using (DbConnection con = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				con.Open();
				var locationTreeDb = new LocationTreeDb(con);

				//Grouping by HomeLocationId is done to make the employee permission check a bit more performant
				foreach (var anEmployeeGroupByHomeLocation in new WcfEmployeeGetter(con).GetAll().Where(e => !e.Deactivated).GroupBy(x => x.HomeLocationId))
				{
					// Only one permission check is made for each home location, instead of one for
					// each employee.
					if (locationTreeDb.PermissionCheck(Info.CurrentEmployee.Id, anEmployeeGroupByHomeLocation.Key, Permissions.ViewEmployee))
					{
						foreach (var employee in anEmployeeGroupByHomeLocation)
						{
							result.Add(employee);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Callback from prompt to select employee to edit
		/// </summary>
		private void OnEmployeeSelected(List<IScreenObject> selectedEmployees)
		{
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeEditMenuSelectEmployee, Info, () =>
				{
					// Anything other than exactly one selected employee closes the whole menu, as
					// does a failure in this task.
					if (selectedEmployees != null && selectedEmployees.Count == 1 && selectedEmployees[0] is WcfEmployee selectedEmployee)
					{	// Employee Selection
						mTargetEmployee = selectedEmployee;
						UserInstructions = $"{GUIStrings.Editing}: {mTargetEmployee?.DisplayName}";
						IdCard.ChangeSelection(mTargetEmployee);
						using (DbConnection con = DalFactory.GetDbConnection(Info.DbConnectionString))
						{
							con.Open();
							var profileDb = new ProfileDb(con, false);
							// These are the permissions of the signed-in employee at the target's
							// home location, not the target employee's own permissions.
							PermissionsForTargetEmployee = profileDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, mTargetEmployee.HomeLocationId);
						}
					}
					else
					{	// Cancel or go back or flakiness.... close menu
						CancelCommand.Execute(null);
					}
				},
				() => { CancelCommand.Execute(null); });
		}

		/// <summary>
		/// Prompt the UI to scan-in a badge, which will update the target employee's badge if provided
		/// </summary>
		private void EditEmployeeBadge(bool isPrimaryBadge)
		{
			// 10000 is passed through to the scan prompt as it stands.
			new DeviceBadgeScanRequestVM(isPrimaryBadge ? GUIStrings.ScanNewBadge : GUIStrings.ScanTempBadge, result => OnBadgeScanReceived(result, isPrimaryBadge), mInfo, 10000, false).Launch();
		}

		/// <summary>
		/// Callback from scan prompt; receives scanned string, or an empty string to construct ScanError message, regardless if primary badge or not
		/// </summary>
		private void OnBadgeScanReceived(string result, bool isPrimaryBadge)
		{
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeEditMenuChangeBadgeScanRx, Info, () =>
			{
				if (string.IsNullOrWhiteSpace(result))
				{
					new MessageOverlayVM($"{GUIStrings.Cancelled}: {GUIStrings.NoInputDetected}", Info).Launch();
				}
				else
				{
					using (DbConnection con = DalFactory.GetDbConnection(Info.DbConnectionString))
					{
						con.Open();
						
						// Validation happens before the primary and temporary paths split, so both
						// reject a badge that the validator does not accept for this employee.
						if (!WcfEmployeeValidator.ValidateBadge(result, mTargetEmployee.Id, con, false, out var error))
						{
							throw new ToolControlValidationException(ConditionLocations.EmployeeEditMenuChangeBadgeScanRx, new List<ValidationError> { error });
						}
					}

					if (isPrimaryBadge)
					{	// Primary Badge
						// The employee is read again from the database before the change, so only
						// the badge field differs from the stored record when it is saved.
						var employee = GetFreshEmployeeInfo(mTargetEmployee.Id);
						employee.Badge = result;
						ValidateAndSaveEmployee(employee);
					}
					else
					{
						// A temporary badge that matches the employee's primary badge is rejected
						// before an expiry is asked for.
						if (result == mTargetEmployee.Badge)
						{
							throw new ToolControlValidationException(ConditionLocations.EmployeeEditMenuChangeBadgeScanRx, new List<ValidationError>
							{
								new ValidationError(mTargetEmployee.Id, ValidationErrorTypes.NotAllowed, FieldTypes.BadgeExpirationTimeUTC, result)
							});
						}

						// Temp Badge
						new BadgeExpirationSelectVM(Info,
							x => OnTempBadgeExpirationSelected(x, result)).Launch();
					}
				}
			}, () => { });
		}

		/// <summary>
		/// Callback for expiration selection
		/// </summary>
		private void OnTempBadgeExpirationSelected(DateTime? expiration, string badge)
		{
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeEditMenuChangeTempBadgeExpiration, Info, () =>
			{
				// A null expiration means the expiry selection was cancelled, so nothing is saved.
				if (expiration.HasValue)
				{
					var employee = GetFreshEmployeeInfo(mTargetEmployee.Id);
					employee.TemporaryBadge = new WcfTemporaryBadge { EndTime = expiration.Value, Badge = badge, EmployeeId = mTargetEmployee.Id };
					ValidateAndSaveEmployee(employee);
				}
			}, () => { });
		}

		private WcfEmployee GetFreshEmployeeInfo(int employeeId)
		{
			using (DbConnection con = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				con.Open();
				return new WcfEmployeeGetter(con).GetByPrimaryKey(employeeId);
			}
		}

		/// <summary>
		/// Validates and saves an employee
		/// </summary>
		private void ValidateAndSaveEmployee(WcfEmployee employee)
		{
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.EmployeeEditMenuSave, Info, () =>
				{
					// Only the employee record is sent; access, groups and location profiles are
					// null in the update.
					new EmployeeGuiUpdater(new WcfEmployeeUpdate {Employee = employee, EmployeeAccess = null, Groups = null, LocationProfiles = null} ).Execute(Info);
					new MessageOverlayVM(GUIStrings.Success, Info).Launch();
				},
				() => { });
		}

		/// <inheritdoc />
		protected override void OnFinished()
		{
			base.OnFinished();
			// IdCard is disposed and cleared before the owner's callback runs.
			IdCard?.Dispose();
			IdCard = null;
			mCallback?.Invoke();
		}
	}
}
