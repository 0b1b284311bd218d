/*
 * Compares a location with its stored version and returns event-log entries, each tagged with the
 * parent location id the caller passes in. Contact changes look up the contact's employee record
 * to attach that employee's home location. Template changes look up display names. Both lookups go
 * through the database access held in LogInfo.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog.DbChange;
using Database.Update;


namespace Database.ChangeLogging
{
	public static class LocationChangeLogger
	{
		/// <summary>
		/// A new location first logs Added and LocationTypeSet. It is then compared against a
		/// placeholder holding only its id, its type and Deactivated false, so each populated field
		/// is logged as a change from unset.
		/// </summary>
		public static List<WcfEventLog> LogChanges(this WcfLocation update, WcfLocation old, int locationParentId, LogInfo info)
		{
			var logs = new List<WcfEventLog>();
			
			if(old == null)
			{
				logs.Add(LocationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, locationParentId));
				logs.Add(LocationLogBuilder.LocationTypeSet(info.LogTime, info.EmployeeId, update.Id, locationParentId, update.LocationType));
				
				old = new WcfLocation(update.LocationType)
				{
					Id = update.Id,
					Deactivated = false,
				};
			}

			if(update.Deactivated && !old.Deactivated)
			{
				logs.Add(LocationLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, locationParentId));
			}

			if(!update.Deactivated && old.Deactivated)
			{
				logs.Add(LocationLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, locationParentId));
			}

			if(update.Name != old.Name)
			{
				logs.Add(LocationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, old.Name, update.Name, locationParentId));
			}

			if(update.CustomerId != old.CustomerId)
			{
				logs.Add(LocationLogBuilder.CustomIdChanged(info.LogTime, info.EmployeeId, update.Id, old.CustomerId, update.CustomerId, locationParentId));
			}

			if(update.Notes != old.Notes)
			{
				logs.Add(LocationLogBuilder.NotesChanged(info.LogTime, info.EmployeeId, update.Id, old.Notes, update.Notes, locationParentId));
			}

			if(update.Tag != old.Tag)
			{
				// Tags are tested with IsNullOrEmpty, so an empty tag counts as none but a
				// whitespace tag is logged.
				if(!string.IsNullOrEmpty(old.Tag))
				{
					logs.Add(TagLogBuilder.LocationDeleted(info.LogTime, info.EmployeeId, update.Id, locationParentId, old.Tag));
				}
				if(!string.IsNullOrEmpty(update.Tag))
				{
					logs.Add(TagLogBuilder.LocationAdded(info.LogTime, info.EmployeeId, update.Id, locationParentId, update.Tag));
				}
			}

			if(old.ContactId != update.ContactId)
			{
				if(old.ContactId != null)
				{
					var employeeDb = new EmployeeDb(info);
					var employee = employeeDb.GetById(old.ContactId.Value);
					// If the employee record is not found, the entry gets -1 as the home location.
					int employeeHomeLocationId = employee == null ? -1 : employee.HomeLocationId;

					logs.Add(LocationContactLogBuilder.Deleted(info.LogTime, info.EmployeeId, old.ContactId.Value, employeeHomeLocationId, update.Id, locationParentId));
				}
				if(update.ContactId != null)
				{
					var employeeDb = new EmployeeDb(info);
					var employee = employeeDb.GetById(update.ContactId.Value);
					int employeeHomeLocationId = employee == null ? -1 : employee.HomeLocationId;

					logs.Add(LocationContactLogBuilder.Added(info.LogTime, info.EmployeeId, update.ContactId.Value, employeeHomeLocationId, update.Id, locationParentId));
				}
			}

			if(old.TemplateId != update.TemplateId)
			{
				var templateDb = new LocationTemplateDb(info.DbConnection, true);

				// Null template ids give null names. Each non-null id is looked up separately, so
				// changing template 3 to 5 makes two reads and logs one TemplateChanged carrying
				// both ids and both names.
				string oldName = old.TemplateId == null ? null : templateDb.GetTemplateNameDisplay(old.TemplateId.Value).DisplayName;
				string newName = update.TemplateId == null ? null : templateDb.GetTemplateNameDisplay(update.TemplateId.Value).DisplayName;

				logs.Add(LocationLogBuilder.TemplateChanged(info.LogTime, info.EmployeeId, update.Id, old.TemplateId, update.TemplateId, oldName, newName, locationParentId));
			}

			return logs;
		}
	}
}
