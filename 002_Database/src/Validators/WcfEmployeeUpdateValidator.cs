/*
 * Validates an employee update in two passes. Validate checks the data itself: the employee and
 * PIN go through their own validators, a guard on the service database keeps at least one active
 * employee able to edit profiles, and employees may not deactivate themselves.
 * ValidateAuthorization compares the update with the stored employee and checks that the acting
 * employee, logInfo.EmployeeId, holds the permission for each change, including group memberships
 * and location profile assignments. Both return the full list of errors found, and
 * ValidateAuthorization also writes a log line for each refusal.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
	public static class WcfEmployeeUpdateValidator
	{
		public static List<ValidationError> Validate(this WcfEmployeeUpdate update, LogInfo logInfo, bool isServiceDb)
		{
			update.CleanUpStringProperties();
			List<ValidationError> validationErrors = new List<ValidationError>();
			if (update.Employee == null)
			{
				// Without an employee the error uses id -1, and the PIN is still validated below.
				validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.NullOrEmpty, FieldTypes.LessThanTwo, string.Empty, "Employee"));
			}
			else
			{
				validationErrors.AddRange(update.Employee.Validate(logInfo.DbConnection, isServiceDb));
			}

			if (update.EmployeePin != null)
				validationErrors.AddRange(update.EmployeePin.Validate());
			
			if (isServiceDb && update.Employee != null) //this check only makes sense when connected to the main database
			{
				// Only deactivation, an EmployeeAccess marked Delete, or a supplied set of
				// location profiles triggers the database lookup; other updates skip it.
				if ((update.Employee.Deactivated || (update.EmployeeAccess?.Delete ?? false) || update.LocationProfiles != null)) //is admin user being modified in a potentially devastating way?
				{
					EmployeeDb employeeDb = new EmployeeDb(logInfo.DbConnection, isServiceDb);
					List<int> employeeIds = employeeDb.GetActiveEmployeeIdsWhoCanEditProfiles();//is this admin employee the only one left who could edit profiles?
					// The guard fires only when exactly one such employee remains and it is the
					// one being updated; with two or more, any one of them may lose the right.
					if (employeeIds.Count == 1 && employeeIds.First() == update.Employee.Id)
					{
						string prohibition = null;
						// Only one prohibition is reported, checked in this order: deactivation,
						// then access deletion, then profiles.
						if (update.Employee.Deactivated)
							prohibition = GUIStrings.DeactivationProhibited;
						else if (update.EmployeeAccess?.Delete ?? false)
							prohibition = GUIStrings.AdminLogin + " - " + GUIStrings.ClearProhibited;
						else if (update.LocationProfiles != null)
						{
							// Profile editing is judged by the profile assigned at the root
							// location. Having no entry there, or a profile whose ManageProfiles
							// permission is missing or not allowed, is prohibited.
							var profile = update.LocationProfiles.FirstOrDefault(p => p.TargetID == EventLog.ROOT_LOCATION_ID);
							if (profile == null)
								prohibition = GUIStrings.Profile + " - " + GUIStrings.ClearProhibited; //admin profile assignment has been cleared
							else
							{
								var permProfile = new WcfProfileGetter(logInfo.DbConnection).GetByPrimaryKey(profile.ProfileID);
								var editProfilePermission = permProfile?.Permissions?.FirstOrDefault(p => p.Task == Permissions.ManageProfiles);
								if (editProfilePermission == null || editProfilePermission.Allowed == false)
									prohibition = GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited;//admin profile has been changed to not allow edit profile permission
							}
						}
						
						if (prohibition != null)
							validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.MustHaveAtLeastOne, FieldTypes.LessThanTwo, string.Empty, prohibition + " (" + GUIStrings.MustHaveEmployeeWithEditProfilesPermission + ")"));
					}
				}
			}

			// This runs whether or not isServiceDb is set: the logged-in employee may not
			// deactivate their own record.
			if (update.Employee != null && update.Employee.Deactivated && logInfo.EmployeeId == update.Employee.Id)
				validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.MustHaveAtLeastOne, FieldTypes.LessThanTwo, string.Empty, GUIStrings.DeactivationProhibited + ": " + GUIStrings.EmployeeCantDeactivateHimself));
			return validationErrors;
		}

		/// <summary>
		/// update.Employee must not be null here, because its Id and HomeLocationId are read
		/// without a check. Permissions belong to the acting employee at the updated employee's new
		/// home location. They come back as a positional array, and each check below names its
		/// slot's permission in its error text.
		/// </summary>
		public static List<ValidationError> ValidateAuthorization(this WcfEmployeeUpdate update, LogInfo logInfo)
		{
			List<ValidationError> validationErrors = new List<ValidationError>();
			ProfileDb profileDb = new ProfileDb(logInfo.DbConnection, false);
			var permissions = profileDb.GetEmployeeCombinedPermissions(logInfo.EmployeeId, update.Employee.HomeLocationId);
			var oldEmp = new WcfEmployeeUpdateGetter(logInfo.DbConnection).GetByPrimaryKey(update.Employee.Id);
			// A new employee (nothing stored) or a change of the Deactivated flag counts as adding
			// or removing and needs only that permission. The per-field checks in the else branch
			// run only for other edits of an existing employee.
			if (oldEmp?.Employee == null || oldEmp.Employee.Deactivated != update.Employee.Deactivated)
			{
				if (permissions[2] == false)
				{
					validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited + ": EmployeeAddRemove permission"));
					Log.Write("Employee didn't have permission for add/removal of employees.");
				}
			}
			else
			{
				if (oldEmp.Employee.Badge != update.Employee.Badge && permissions[7] == false)
				{
					validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited + ": BadgeEdit permission"));
					Log.Write("Employee didn't have permission for changing badge.");
				}
				if (oldEmp.Employee.UserName != update.Employee.UserName && permissions[6] == false)
				{
					validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited + ": AdminAccessEdit permission"));
					Log.Write("Employee didn't have permission for changing admin user name.");
				}
				// A change to any of the name fields, the title or the customer id needs one
				// permission, so several changed fields still give at most one error.
				if (oldEmp.Employee.FirstName != update.Employee.FirstName
					|| oldEmp.Employee.LastName != update.Employee.LastName
					|| oldEmp.Employee.MiddleInitial != update.Employee.MiddleInitial
					|| oldEmp.Employee.Title != update.Employee.Title
					|| oldEmp.Employee.CustomerId!= update.Employee.CustomerId)
				{
					if (permissions[1] == false)
					{
						validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited + ": EmployeeInfoEdit permission"));
						Log.Write("Employee didn't have permission edit personal info of employees.");
					}
				}
				if ( oldEmp.Employee.CellPhone != update.Employee.CellPhone
					|| oldEmp.Employee.Email != update.Employee.Email
					|| oldEmp.Employee.Carrier != update.Employee.Carrier)
				{
					if (permissions[5] == false)
					{
						validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited + ": ContactInfoEdit permission"));
						Log.Write("Employee didn't have permission to edit contact info of employees.");
					}
				}
				// Moving an employee to another home location needs the same permission slot as
				// adding or removing.
				if (oldEmp.Employee.HomeLocationId != update.Employee.HomeLocationId && permissions[2] == false)
				{
					validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, GUIStrings.Profile + " - " + GUIStrings.ChangeProhibited + ": EmployeeAddRemove permission for home location"));
					Log.Write("Employee didn't have permission to edit home location of employees.");
				}
			}

			// Unlike the field checks, group and profile permissions are checked per location
			// through the location tree.
			var locationTreeDb = new LocationTreeDb(logInfo.DbConnection);
			if (update.Groups != null)
			{
				List<int> oldEmpGroups = oldEmp == null ? new List<int>() : oldEmp.Groups.ToList();
				List<int> newEmpGroups = update.Groups.ToList();
				// Only the symmetric difference is checked: old groups {1,2} and new {2,3} give
				// {1,3}, so unchanged memberships need no permission. A null update.Groups skips
				// this check entirely.
				var differentGroupIds = oldEmpGroups.Except(newEmpGroups).Union(newEmpGroups.Except(oldEmpGroups));
				WcfGroupGetter getter = new WcfGroupGetter(logInfo.DbConnection);
				foreach (int groupId in differentGroupIds)
				{
					var group = getter.GetByPrimaryKey(groupId);
					// Permission is checked at each group's own home location, not at the
					// employee's.
					if (locationTreeDb.PermissionCheck(logInfo.EmployeeId, group.HomeLocationId, Permissions.GroupMemberChange) == false)
					{
						validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.LessThanTwo, string.Empty, $"{GUIStrings.Group} - {GUIStrings.ChangeProhibited}: GroupMemberChange permission group id = {groupId}"));
						Log.Write($"Employee didn't have permission to modify group membership, group id = {groupId}.");
					}
				}
			}
			
			if (update.LocationProfiles != null)
			{
				List<WcfProfileRelation> oldProfiles = oldEmp == null ? new List<WcfProfileRelation>() : oldEmp.LocationProfiles.ToList();
				List<WcfProfileRelation> newProfiles = update.LocationProfiles.ToList();
				// Except and Union compare relations using WcfProfileRelation's own equality, so
				// which assignments count as changed depends on how that type defines Equals.
				var differentLocProfiles = oldProfiles.Except(newProfiles).Union(newProfiles.Except(oldProfiles));
				ProfilesGrantingDb profilesGrantingDb = new ProfilesGrantingDb(logInfo.DbConnection);
				foreach (WcfProfileRelation locProfile in differentLocProfiles)
				{
					// Both checks run for every changed relation, so one relation can add two
					// errors: one for viewing the target location and one for not being allowed to
					// grant that profile there.
					if (locationTreeDb.PermissionCheck(logInfo.EmployeeId, locProfile.TargetID, Permissions.LocationInfoView) == false)
					{
						validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.ProfileId, locProfile.ProfileID.ToString(), $"{GUIStrings.Profile} - {GUIStrings.ChangeProhibited}: LocationInfoView permission, location id = {locProfile.TargetID}"));
						Log.Write($"Employee didn't have permission to view profiles at that location. location id = {locProfile.TargetID}");
					}
					if (profilesGrantingDb.GetProfilesGrantableByEmployeeAtLocation(logInfo.EmployeeId, locProfile.TargetID).Exists(x => x.Id == locProfile.ProfileID) == false)
					{
						validationErrors.Add(new ValidationError(update.Employee.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.ProfileId, locProfile.ProfileID.ToString(), $"{GUIStrings.Profile} - {GUIStrings.ChangeProhibited}: no permission to grant profile type at location id = {locProfile.TargetID}"));
						Log.Write($"Employee didn't have permission to grant the desired profile type at that location. location id = {locProfile.TargetID}");
					}
				}
			}

			return validationErrors;
		}
	}
}
