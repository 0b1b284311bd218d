/*
 * Runs an on-device chain of overlays that adds a new employee by badge or changes an existing
 * employee's profile at one location. Each overlay's callback starts the next step: permission
 * check and badge scan, lookup by badge, confirmation, location choice, then profile choice. New
 * employees then enter last and first name, and a background save ends the chain. The m-prefixed
 * fields carry the target, location and profile between steps, and mIsAddingNewEmployee picks the
 * branches. Every step runs inside an exception handler that falls back to cancelling, and a
 * declined or null answer also cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.Constants;
using Database.DisplayClasses;
using Database.Update;
using GuiShared.FileManagement;
using GuiShared.GuiUpdaters;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Employees
{
	public partial class EmployeeAddAtDeviceVM : AbstractStandardDeviceOverlayBaseVM
	{
		/// <summary>
		/// mSelectedLocationTree is set in OnLocationSelected and mSelectedProfile in
		/// OnProfileSelected; SaveEmployee reads both, so it must only run after those steps.
		/// </summary>
		protected LocationTreeProfilePicker mSelectedLocationTree;
		protected NameId mSelectedProfile;

		/// <summary>
		/// Holds either the update loaded for a known badge or, for an unknown badge, a new one
		/// whose employee has Id -1 and the scanned badge.
		/// </summary>
		protected WcfEmployeeUpdate mEmployeeUpdateTarget;
		protected IDeviceInfoBase mDeviceInfo;

		/// <summary>
		/// True for an unknown badge. It adds the AddUser check when building locations and keeps
		/// the Id -1 profile entry off the list. It also triggers the name prompts and makes
		/// SaveEmployee replace LocationProfiles instead of editing them.
		/// </summary>
		protected bool mIsAddingNewEmployee;
		private readonly Action mCallback;

		public EmployeeAddAtDeviceVM(IDeviceInfoBase deviceInfo, Action callback)
			: base("*New Employee", deviceInfo, HelpMenuKey.Undefined, false, 0)
		{
			mDeviceInfo = deviceInfo;
			mCallback = callback;
		}

		protected override void OnFinished()
		{
			base.OnFinished();
			// The caller's callback runs only after the base class has finished.
			mCallback?.Invoke();
		}

		#region Overrides
		public override void Activate()
		{
			// GrantProfile permission at the device's location is required before the badge scan
			// is offered. The connection is disposed before the scan overlay launches.
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.EmployeeAddAtDevice1,
				Info,
				() =>
				{
					using (var dbCon = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
					{
						dbCon.Open();

						if (!new LocationTreeDb(dbCon).PermissionCheck(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventInfo.DeviceLocationId, Permissions.GrantProfile))
						{
							new MessageOverlayVM("You don't have permission to grant profiles to access this device", mDeviceInfo, CancelCommandExecute).Launch();
							return;
						}
					}
					new DeviceBadgeScanRequestVM(BadgeScanPrompt, OnUserBadgeScan, mDeviceInfo).Launch();
				},
				CancelCommandExecute);
		}

		/// <summary>
		/// Subclasses can override these prompts and name defaults to reuse the same flow.
		/// </summary>
		protected virtual string BadgeScanPrompt => GUIStrings.ScanNewBadge;

		protected virtual string LastNameDefault => "";
		protected virtual string FirstNameDefault => "";
		
		protected virtual string LastNameUserPrompt => "Enter last name:";
		protected virtual string FirstNameUserPrompt => "Enter first name:";
		#endregion

		private void OnUserBadgeScan(string badgeScan)
		{
			// An unknown badge means a new employee. Adding one needs AddUser permission on the
			// device's parent location, unless the device location is itself a valid general home
			// location.
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.OnUserBadgeScan2,
				Info,
				() =>
				{
					if (string.IsNullOrEmpty(badgeScan))
					{
						CancelCommand.Execute(null);
						return;
					}

					// A null result means no employee has this badge.
					var employeeUpdate = new DbSyncer(mDeviceInfo).GetEmployeeUpdateFromBadge(badgeScan);
					
					if (employeeUpdate == null)
					{
						{
							using (var dbCon = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
							{
								dbCon.Open();

								if (!mDeviceInfo.DeviceLocation.LocationType.IsValidGeneralHomeLocation() && !new LocationTreeDb(dbCon).PermissionCheck(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventInfo.DeviceParentLocationId, Permissions.AddUser))
								{
									new MessageOverlayVM("You don't have permission to add a new user", mDeviceInfo, CancelCommandExecute).Launch();
									return;
								}
							}
						}

						mIsAddingNewEmployee = true;
						mEmployeeUpdateTarget = new WcfEmployeeUpdate {Employee = new WcfEmployee { Id = -1, Badge = badgeScan } };
					}
					else
					{
						mIsAddingNewEmployee = false;
						mEmployeeUpdateTarget = employeeUpdate;
					}

					// employeeUpdate is null for a new employee, so DisplayName is only read in
					// the edit branch.
					var subPrompt = mIsAddingNewEmployee ? "Add new employee?" : $"Edit {employeeUpdate.Employee.DisplayName}?";

					new DialogOverlayVM(
						subPrompt,
						mDeviceInfo,
						r =>
						{
							if (r)
								PromptForLocation();
							else
								CancelCommandExecute();
						},
						GUIStrings.Yes,
						GUIStrings.Cancel).Launch();
				},
				CancelCommandExecute);
		}

		private void PromptForLocation()
		{
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.EmployeeAddAtDevice3,
				Info,
				() =>
				{
					// The list is empty when the device location offers no positive-Id profile or
					// the operator fails a permission check there.
					var selectableProfiles = BuildSelectableProfileList(mDeviceInfo.DeviceLocation.Id, mIsAddingNewEmployee);
					if(selectableProfiles.Count == 0)
					{
						new MessageOverlayVM("You don't have permission to grant profiles to access this device", mDeviceInfo, CancelCommandExecute).Launch();
						return;
					}
					ShowLocationSelect(selectableProfiles);
				},
				CancelCommandExecute);
		}

		/// <summary>
		/// One button per selectable location, root first; cancelling passes null on, which
		/// cancels the add.
		/// </summary>
		protected virtual void ShowLocationSelect(List<LocationTreeProfilePicker> selectableProfiles)
		{
			var choices = selectableProfiles
				.Select(p => new ScreenObjectSelectorDisplay(p, x => OnLocationSelected(p), Info))
				.ToList();
			new DialogMultiButtonVM(Info, GUIStrings.Select + ": " + GUIStrings.Location, choices, true, () => OnLocationSelected(null)).Launch();
		}

		/// <summary>
		/// Walks upward from the device location through parent links, keeping each node the
		/// operator may use. The walk stops at a node with no grantable profile of Id above 0, at
		/// the first failed check (GrantProfile, plus AddUser when new), or at a node that is its
		/// own parent. The result is reversed so the root comes first. With the device at 5, parent
		/// 3 and root 1, this gives [1, 3, 5]; if the check fails at 3, it gives [5].
		/// </summary>
		private List<LocationTreeProfilePicker> BuildSelectableProfileList(int leafStartId, bool isNewEmployee)
		{
			var retList = new List<LocationTreeProfilePicker>();
			LocationTreeProfilePicker currentNode;

			using (var dbCon = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
			{
				dbCon.Open();

				var locationTreeDb = new LocationTreeDb(dbCon);

				//Get all possible locations/profiles for selected employee
				//	this may exceed what the current employee has access to
				//	if any do, we will get them from the location tree below
				var posibleLocationProfiles = new EmployeeLocationProfilesDb(dbCon).GetLocationsTreeProfilePickerForEmployee(
					mEmployeeUpdateTarget.Employee.Id, Info.CurrentEmployee.Id);

				currentNode = posibleLocationProfiles.FirstOrDefault(t => t.Id == leafStartId);
				while (currentNode != null && currentNode.GrantableProfiles.Any(gp => gp.Id > 0))
				{
					if ((isNewEmployee && !locationTreeDb.PermissionCheck(mDeviceInfo.CurrentEmployee.Id, currentNode.Id, Permissions.AddUser)) ||
						!locationTreeDb.PermissionCheck(mDeviceInfo.CurrentEmployee.Id, currentNode.Id, Permissions.GrantProfile))
					{
						break;
					}
					retList.Add(currentNode);
					if (currentNode.Id == currentNode.ParentId)
						break;
					currentNode = posibleLocationProfiles.FirstOrDefault(t => t.Id == currentNode.ParentId);
				}
			}

			retList.Reverse();
			return retList;
		}

		protected void OnLocationSelected(LocationTreeProfilePicker selectedLocation)
		{
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.OnLocationSelected4,
				Info,
				() =>
				{
					if (selectedLocation == null)
					{
						CancelCommand.Execute(null);
						return;
					}

					mSelectedLocationTree = selectedLocation;
					var viableGrantableProfiles = new List<NameId>();

					// Defaults come first, in ProfileDefaults priority order. Each match is
					// removed from the picker's own GrantableProfiles so the name-sorted pass
					// below cannot add it again, which leaves the picker object changed.
					foreach (string defaultProfile in ProfileDefaults.DefaultProfilesPriorityOrder)
					{
						var prof = selectedLocation.GrantableProfiles.FirstOrDefault(gp => gp.DisplayName == defaultProfile);
						if (prof != null)
						{
							viableGrantableProfiles.Add(prof);
							selectedLocation.GrantableProfiles.Remove(prof);
						}
					}

					// The remaining profiles follow in name order, leaving out the Id -1 entry.
					viableGrantableProfiles.AddRange(selectedLocation.GrantableProfiles.Where(gp => gp.Id != -1).OrderBy(gp => gp.DisplayName));

					if (!mIsAddingNewEmployee)
					{
						// For an existing employee who already has a relation here, the Id -1
						// entry goes last. Choosing it makes SaveEmployee remove that relation.
						if (mEmployeeUpdateTarget.LocationProfiles.Any(lp => lp.TargetID == selectedLocation.Id))
						{
							var currentProfile = selectedLocation.GrantableProfiles.FirstOrDefault(gp => gp.Id == -1);
							if (currentProfile != null)
							{
								viableGrantableProfiles.Add(currentProfile);
							}
						}
					}

					PromptForProfile(viableGrantableProfiles);
				},
				CancelCommandExecute);
		}

		/// <summary>
		/// The base version only cancels; a subclass must override it to show the profiles and call
		/// OnProfileSelected.
		/// </summary>
		protected virtual void PromptForProfile(List<NameId> grantableProfiles)
		{
			CancelCommand.Execute(null);
		}

		protected void OnProfileSelected(NameId selectedProfile)
		{
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.OnProfileSelected,
				Info,
				() =>
				{
					mSelectedProfile = selectedProfile;
					if( selectedProfile == null )
					{
						CancelCommand.Execute( null );
						return;
					}

					if( mIsAddingNewEmployee )
					{
						// The new employee's home is the chosen location when it is a valid
						// general home location; otherwise it is that location's parent.
						if( mSelectedLocationTree.LocationType.IsValidGeneralHomeLocation() )
						{
							mEmployeeUpdateTarget.Employee.HomeLocationId = mSelectedLocationTree.Id;
						}
						else
						{
							mEmployeeUpdateTarget.Employee.HomeLocationId = mSelectedLocationTree.ParentId;
						}
						PromptForLastName();
					}
					else
					{
						// Existing employees skip the name prompts and save at once.
						SaveEmployee();
					}
				},
				CancelCommandExecute);
		}

		#region Add Employe Helpers
		private void PromptForLastName()
		{
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.EmployeeAddAtDevice5,
				Info,
				() =>
				{
					new TouchScreenKeyboardOverlayVM(Info,
						TouchScreenKeyboardKeySets.FullKeyboard,
						LastNameUserPrompt,
						LastNameDefault,
						(x) =>
						{
							// A null keyboard result means the user cancelled.
							if (x == null)
								CancelCommand.Execute(null);
							else
							{
								mEmployeeUpdateTarget.Employee.LastName = x;
								PromptForFirstName();
							}
						}).Launch();
				},
				CancelCommandExecute);
		}

		private void PromptForFirstName()
		{
			ExceptionHelper.ExceptionDisplayHandler(
				ConditionLocations.EmployeeAddAtDevice6,
				Info,
				() =>
				{
					new TouchScreenKeyboardOverlayVM(Info,
						TouchScreenKeyboardKeySets.FullKeyboard,
						FirstNameUserPrompt,
						FirstNameDefault,
						(x) =>
						{
							if (x == null)
								CancelCommand.Execute(null);
							else
							{
								mEmployeeUpdateTarget.Employee.FirstName = x;
								SaveEmployee();
							}
						}).Launch();
				},
				CancelCommandExecute);
		}
		#endregion

		private void SaveEmployee()
		{
			// Runs as a background task and cancels the overlay if it fails. A new employee gets
			// exactly one relation, for the chosen location. For an existing employee, the
			// relation at that location is updated, removed when the profile Id is -1, or added if
			// none exists.
			ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(
				ConditionLocations.SaveEmployee7,
				Info,
				() =>
				{
					Log.Write($"Selected {mSelectedProfile.Id}/{mSelectedProfile.DisplayName} @\n " +
					          $"{mSelectedLocationTree.Id}/{mSelectedLocationTree.DisplayName} for user\n " +
					          $"{mEmployeeUpdateTarget.Employee.Id}/{mEmployeeUpdateTarget.Employee.DisplayName}");

					if (mIsAddingNewEmployee)
					{
						mEmployeeUpdateTarget.LocationProfiles = new List<WcfProfileRelation>
						{
							new WcfProfileRelation
							{
								ProfileID = mSelectedProfile.Id,
								TargetID = mSelectedLocationTree.Id
							}
						};
					}
					else
					{
						var locProf = mEmployeeUpdateTarget.LocationProfiles.FirstOrDefault(lp => lp.TargetID == mSelectedLocationTree.Id);
						if (locProf != null)
						{
							if (mSelectedProfile.Id == -1)
								mEmployeeUpdateTarget.LocationProfiles.Remove(locProf);
							else
								locProf.ProfileID = mSelectedProfile.Id;
						}
						else
						{
							mEmployeeUpdateTarget.LocationProfiles.Add(new WcfProfileRelation
							{
								ProfileID = mSelectedProfile.Id,
								TargetID = mSelectedLocationTree.Id
							});
						}
					}
					
					// The update is sent before the success message appears, and dismissing that
					// message closes this overlay through CancelCommand.
					new EmployeeGuiUpdater(mEmployeeUpdateTarget).Execute(Info);
					new MessageOverlayVM(GUIStrings.Success, Info, () => CancelCommand.Execute(null)).Launch();
				},
				() =>
				{
					CancelCommand.Execute(null);
				});
		}
	}

}
