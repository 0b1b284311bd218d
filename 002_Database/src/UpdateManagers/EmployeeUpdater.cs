/*
 * Applies an employee update and its related records: the employee row, access, PIN, token,
 * location profiles, groups and certifications. ManageUpdate first inserts, updates or deactivates
 * the employee, then handles each related section whose value is non-null; a section left null is
 * not touched. mIsServiceDb switches between service behaviour (hashing secrets, writing event
 * logs as it goes, reading previous certifications) and client behaviour (first clearing unique
 * fields that would clash). LogChanges uses mPreviousItem, mTokenUpdater and
 * mPreviousCertifications, which ManageUpdate fills, so it belongs after ManageUpdate.
 */
using Database.ChangeLogging;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;

namespace Database.UpdateManagers
{
	public class EmployeeUpdater : IDbUpdateManager
	{
		private readonly WcfEmployeeUpdate mUpdate;
		private WcfEmployee mPreviousItem;
		private readonly bool mIsServiceDb;
		/// <summary>
		/// Set only when a deactivation on the service database finds a token to remove; LogChanges
		/// then appends that updater's change log.
		/// </summary>
		private EmployeeTokenUpdater mTokenUpdater;
		/// <summary>
		/// Filled only on the service database, just before certifications are rewritten; it stays
		/// null otherwise.
		/// </summary>
		private List<int> mPreviousCertifications;

		#region Interface Members - Properties.

		public ConditionLocations ConditionLocation => ConditionLocations.EmployeeUpdater;
		/// <summary>
		/// Gathers the event logs produced while ManageUpdate runs, apart from those LogChanges
		/// returns.
		/// </summary>
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		

		#endregion


		#region Constructors

		public EmployeeUpdater(WcfEmployeeUpdate update, bool isServiceDb)
		{
			mUpdate = update;
			mIsServiceDb = isServiceDb;
		}

		#endregion


		#region Interface Members - Logging

		public string GetUpdateType()
		{
			return GetType().Name;
		}
		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo() ?? "(Empty)";
		}
		public string GetPreviousInfo()
		{
			return mPreviousItem?.LogInfo() ?? "(Empty)";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			List<WcfEventLog> allChanges = EmployeeChangeLogger.LogChanges(mUpdate.Employee, mPreviousItem, logInfo);

			if (mTokenUpdater != null)
			{
				allChanges.AddRange(mTokenUpdater.LogChanges(logInfo));
			}

			if (mUpdate.Certifications != null)
			{
				List<int> addedCertifications;
				List<int> removedCertifications;

				// A null previous set means every certification in the update is logged as added
				// and none as removed; this is always the case on a client database, where
				// mPreviousCertifications is never filled.
				if (mPreviousCertifications == null)
				{
					addedCertifications = mUpdate.Certifications;
					removedCertifications = new List<int>(0);
				}
				else
				{
					// Set differences both ways, e.g. previous [1, 2, 3] and update [2, 4] give
					// added [4] and removed [1, 3]; Except also drops duplicate ids.
					addedCertifications = mUpdate.Certifications.Except(mPreviousCertifications).ToList();
					removedCertifications = mPreviousCertifications.Except(mUpdate.Certifications).ToList();
				}

				// The display name is looked up per certification id for the log entry; an id with
				// no stored certification gets a null name.
				WcfCertificationGetter certGetter = new WcfCertificationGetter(logInfo.DbConnection, null, null);

				allChanges.AddRange(addedCertifications.Select(c => EmployeeCertificationLogBuilder.Added(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Employee.Id,
					mUpdate.Employee.HomeLocationId, c, certGetter.GetByPrimaryKey(c)?.DisplayName)));

				allChanges.AddRange(removedCertifications.Select(c => EmployeeCertificationLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Employee.Id,
					mUpdate.Employee.HomeLocationId, c, certGetter.GetByPrimaryKey(c)?.DisplayName)));
			}

			return allChanges;
		}

		#endregion


		#region Interface Members - Validation

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			return Database.Validators.WcfEmployeeUpdateValidator.Validate(mUpdate, logInfo, mIsServiceDb);
		}

		#endregion


		#region Interface Members - Update

		public void ManageUpdate(LogInfo logInfo)
		{
			Database.Update.EmployeeDb employeeDb = new Database.Update.EmployeeDb(logInfo.DbConnection, mIsServiceDb);
			Database.Update.EmployeeAccessDb employeeAccessDb = new Database.Update.EmployeeAccessDb(logInfo.DbConnection);
			Database.Update.EmployeePinsDb employeePinDb = new Database.Update.EmployeePinsDb(logInfo.DbConnection);

			mUpdate.Employee.DisplayNameRefresh();

			if (mIsServiceDb == false)
			{
				//This is a client-side manager, clear any fields that are going to overwrite unique data,
				//in case the item was deleted on the service but this wasn't synced yet.
				if (mUpdate.Employee.Badge != null || mUpdate.Employee.TemporaryBadge != null)
				{
					// Only badge strings are passed: for the temporary badge that is its Badge
					// value, or null when none is set.
					employeeDb.ClearBadgesNotAssignedToUser(mUpdate.Employee.Id, mUpdate.Employee.Badge, mUpdate.Employee.TemporaryBadge?.Badge);
				}
				if (mUpdate.Employee.UserName != null || mUpdate.Employee.CustomerId != null)
				{
					employeeDb.ClearUniqueFieldsNotAssignedToUser(mUpdate.Employee.Id, mUpdate.Employee.CustomerId, mUpdate.Employee.UserName);
				}
			}

			// Read after the client-side clearing, so the previous copy already reflects those
			// cleared fields.
			mPreviousItem = employeeDb.GetById(mUpdate.Employee.Id);

			// No stored employee means a plain insert; an existing one is either newly deactivated
			// or updated in full.
			if (mPreviousItem == null)
			{
				employeeDb.Add(mUpdate.Employee);
			}
			else
			{
				//Validated with the employee - this shouldn't be reactivated.
				if (!mPreviousItem.Deactivated && mUpdate.Employee.Deactivated)
				{
					//mPreviousItem will be out of date if we've updated anything else, so fetch a fresh copy before we modify it:
					mUpdate.Employee = employeeDb.GetById(mUpdate.Employee.Id);
					// From here mUpdate.Employee is the stored copy, not the incoming one, so
					// other field changes in the update are not written, and LogChanges compares
					// this copy with mPreviousItem.
					mUpdate.Employee.Deactivated = true;

					//Deactivate the employee (i.e. clear unique name fields).
					employeeDb.Deactivate(mUpdate.Employee);

					//Clear lock-outs and delete pins & access:
					mUpdate.Employee.Badge = null;
					// These clears happen on the in-memory copy after the Deactivate call; that
					// copy is what LogChanges compares.
					mUpdate.Employee.TemporaryBadge = null;
					// Empty, non-null lists make the profile, group and certification sections
					// below run and replace the employee's memberships with nothing.
					mUpdate.LocationProfiles = new List<WcfProfileRelation>(0);
					mUpdate.Groups = new List<int>(0);
					mUpdate.Certifications = new List<int>(0);

					Database.Update.NotificationsDb notificationsDb = new Database.Update.NotificationsDb(logInfo.DbConnection, mIsServiceDb);

					List<WcfNotificationUpdate> employeeNotifications = notificationsDb.DeleteForEmployee(mUpdate.Employee.Id, mIsServiceDb);

					// Each returned notification is passed to the notification logger with no
					// previous item; the events are written at once and kept in RecordedEvents, on
					// the service database only.
					if(employeeNotifications.Count > 0 && mIsServiceDb)
					{
						Database.Update.EventLogDb log = new Database.Update.EventLogDb(logInfo.DbConnection, mIsServiceDb);

						foreach(WcfNotificationUpdate not in employeeNotifications)
						{
							List<WcfEventLog> eventLogs = NotificationChangeLogger.LogChanges(not, null, logInfo);

							foreach (var e in eventLogs)
							{
								log.AddEventLog(e);
							}

							RecordedEvents.AddRange(eventLogs);
						}
					}

					Database.Update.ScheduledReportDb schRepDb = new Database.Update.ScheduledReportDb(logInfo.DbConnection, mIsServiceDb);
					schRepDb.DeleteForEmployeeId(mUpdate.Employee.Id);


					Database.Update.ReportDb reportDb = new Database.Update.ReportDb(logInfo.DbConnection, mIsServiceDb);
					// Scheduled reports and reports for the employee are removed on both database
					// kinds.
					reportDb.DeleteForEmployeeID(mUpdate.Employee.Id);

					// Nulling the PIN skips the PIN section below, so this delete is not undone.
					mUpdate.EmployeePin = null;
					employeePinDb.Delete(mUpdate.Employee.Id);

					if (mIsServiceDb)
					{
						// Access and token removal happen only on the service database; nulling
						// EmployeeAccess keeps the access section below from writing it again.
						mUpdate.EmployeeAccess = null;
						employeeAccessDb.Delete(mUpdate.Employee.Id);

						WcfEmployeeToken previousToken = new Database.Update.EmployeeTokensDb(logInfo.DbConnection).GetByEmployeeId(mUpdate.Employee.Id);

						if (previousToken != null)
						{
							previousToken.Delete();
							// With no Validate call, the nested updater reads the previous token
							// by employee id itself; it is kept so LogChanges can append the token
							// change.
							mTokenUpdater = new EmployeeTokenUpdater(previousToken, null);
							mTokenUpdater.ManageUpdate(logInfo);
							RecordedEvents.AddRange(mTokenUpdater.RecordedEvents);
						}
					}

					//Clear loose tools assigned to employee:
					Database.Getters.AssignedToolsGetter assignedToolGetter = new Getters.AssignedToolsGetter(logInfo.DbConnection, null, null);
					List<WcfIdRelation> assignedTools = assignedToolGetter.FilterByEmployeeId(mUpdate.Employee.Id);

					// The null-conditional compare is false for a null list, so nothing is cleared
					// then.
					if (assignedTools?.Count > 0)
					{
						Database.Update.AssignedToolsDb assignedToolDb = new Update.AssignedToolsDb(logInfo.DbConnection);

						assignedToolDb.ClearToolsAssignedToEmployee(mUpdate.Employee.Id);
					}
				}
				else
				{
					// Covers every case except a fresh deactivation, including an employee that
					// stays deactivated.
					employeeDb.Update(mUpdate.Employee);
				}
			}

			// Runs after any deactivation, which nulls EmployeeAccess on the service database, so
			// a deactivated employee's access is not rewritten; client databases never write
			// access here.
			if (mIsServiceDb && mUpdate.EmployeeAccess != null)
			{
				IEnumerable<WcfEventLog> employeeAccessLogs = UpdateEmployeeAccess(mUpdate.Employee.Id, mUpdate.Employee.HomeLocationId,
					employeeAccessDb, mUpdate.EmployeeAccess, logInfo);

				Database.Update.EventLogDb log = new Database.Update.EventLogDb(logInfo.DbConnection, mIsServiceDb);

				foreach (var e in employeeAccessLogs)
				{
					log.AddEventLog(e);
				}

				RecordedEvents.AddRange(employeeAccessLogs);
			}
			
			
			if (mUpdate.EmployeePin != null)
			{
				int empId = mUpdate.Employee.Id;
				// The previous PIN is read before the write so the service change log can compare
				// old and new.
				WcfEmployeePin previousPin = new WcfEmployeePinGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(empId);

				if (mUpdate.EmployeePin.Delete)
				{
					employeePinDb.Delete(empId);
				}
				else
				{
					// On the service database a plain PIN is salted and hashed here; otherwise the
					// salt and hash carried by the update are stored as given.
					if (mIsServiceDb && mUpdate.EmployeePin.Pin != null)
					{
						string salt = SaltedHasher.GetSalt();
						string hash = SaltedHasher.GetHash(mUpdate.EmployeePin.Pin, salt);

						mUpdate.EmployeePin.UpdateSaltAndHash(salt, SaltedHasher.GetHash(mUpdate.EmployeePin.Pin, salt), empId);
					}
					else
					{
						mUpdate.EmployeePin.UpdateSaltAndHash(mUpdate.EmployeePin.Salt, mUpdate.EmployeePin.Hash, empId);
					}

					if (previousPin == null)
					{
						employeePinDb.Add(mUpdate.EmployeePin);
					}
					else
					{
						employeePinDb.Update(mUpdate.EmployeePin);
					}
				}

				// PIN events are written and kept only on the service database.
				if (mIsServiceDb)
				{
					List<WcfEventLog> employeePinLogs = EmployeePinChangeLogger.LogChanges(mUpdate.EmployeePin, previousPin, mUpdate.Employee.HomeLocationId, logInfo);

					Database.Update.EventLogDb log = new Database.Update.EventLogDb(logInfo.DbConnection, mIsServiceDb);

					foreach (var e in employeePinLogs)
					{
						log.AddEventLog(e);
					}

					RecordedEvents.AddRange(employeePinLogs);
				}
				
			}


			if (mUpdate.LocationProfiles != null)
			{
				// The service database gets the full LogInfo, the client only the connection; the
				// returned events are kept either way.
				Database.Update.EmployeeLocationProfilesDb employeeLocationProfilesDb = mIsServiceDb ? new Database.Update.EmployeeLocationProfilesDb(logInfo) :
					new Database.Update.EmployeeLocationProfilesDb(logInfo.DbConnection);

				RecordedEvents.AddRange(employeeLocationProfilesDb.UpdateLocationProfilesForEmployee(mUpdate.Employee.Id, mUpdate.LocationProfiles));
			}

			if (mUpdate.Groups != null)
			{
				Database.Update.EmployeesGroupsDb employeesGroupsDb = mIsServiceDb ? new Database.Update.EmployeesGroupsDb(logInfo) :
					new Database.Update.EmployeesGroupsDb(logInfo.DbConnection);

				RecordedEvents.AddRange(employeesGroupsDb.UpdateGroupsForEmployee(mUpdate.Employee.Id, mUpdate.Groups));
			}

			if (mUpdate.Certifications != null)
			{
				if (mIsServiceDb)
				{
					Database.Getters.EmployeeCertificationsGetter empCertGetter = new EmployeeCertificationsGetter(logInfo.DbConnection, null, null);
					// Previous certification ids must be read before
					// UpdateCertificationsForEmployee overwrites them; read afterwards, LogChanges
					// would find no difference.
					mPreviousCertifications = empCertGetter.FilterByEmployeeId(mUpdate.Employee.Id).Select(c => c.Id2).ToList();
				}

				Database.Update.EmployeeCertificationsDb employeeCertificationsDb = new Database.Update.EmployeeCertificationsDb(logInfo.DbConnection);

				employeeCertificationsDb.UpdateCertificationsForEmployee(mUpdate.Employee.Id, mUpdate.Certifications);
			}
		}

		/// <summary>
		/// Writes or deletes the access record for employeeId and returns the change log built
		/// against the stored record.
		/// </summary>
		public static IEnumerable<WcfEventLog> UpdateEmployeeAccess(int employeeId, int employeeHomeLocationId, Database.Update.EmployeeAccessDb accessDb, WcfEmployeeAccess employeeAccess, LogInfo logInfo)
		{
			//If this wasn't already done, set the employeeId to the id of the employee that was sent.
			WcfEmployeeAccess previousAccess = accessDb.GetById(employeeId);

			employeeAccess.EmployeeId = employeeId;
			// The log is built before the salt, hash and timestamps below are set.
			List<WcfEventLog> log = EmployeeAccessChangeLogger.LogChanges(employeeAccess, previousAccess, employeeHomeLocationId, logInfo);

			// A delete returns right after removing the row, with no hashing.
			if (employeeAccess.Delete)
			{
				accessDb.Delete(employeeId);
				return log;
			}

			string salt = SaltedHasher.GetSalt();
			// Whatever arrives in PwHash is hashed with a fresh salt and both fields are replaced,
			// so each add or update stores a new salt.
			string hash = SaltedHasher.GetHash(employeeAccess.PwHash, salt);
			employeeAccess.PwSalt = salt;
			employeeAccess.PwHash = hash;

			// Every save counts as a password change and resets failed logins to 0.
			employeeAccess.LastPwChange = DateTime.UtcNow;
			employeeAccess.NumFailedLogins = 0;

			if (previousAccess == null)
			{
				accessDb.Add(employeeAccess);
				return log;
			}

			// LastLogin is carried over from the stored record so an update does not overwrite it
			// with the incoming value.
			employeeAccess.LastLogin = previousAccess.LastLogin;

			accessDb.Update(employeeAccess);
			return log;
		}


		#endregion
	}
}
