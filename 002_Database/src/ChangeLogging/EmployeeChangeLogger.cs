/*
 * Compares an incoming employee record with its stored version and returns one event-log entry for
 * each difference it finds. Every entry is stamped with the log time and acting employee from
 * LogInfo and tagged with the employee id. When there is no stored version, the method logs
 * creation entries and then compares against a minimal placeholder, so each populated field of a
 * new employee is logged as a change from unset. Shift names are read through the LogInfo
 * connection; the caller receives the list.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.EventLog.DbChange;


namespace Database.ChangeLogging
{
	public static class EmployeeChangeLogger
	{
		/// <summary>
		/// Returns an empty list when nothing differs. The update argument is dereferenced
		/// unconditionally.
		/// </summary>
		public static List<WcfEventLog> LogChanges(this WcfEmployee update, WcfEmployee old, LogInfo info)
		{
			var logs = new List<WcfEventLog>();
			
			if(old == null)
			{
				logs.Add(EmployeeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
				logs.Add(EmployeeLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));

				// The placeholder copies Id and HomeLocationId, so the home-location check below
				// stays quiet after the HomeLocationAdded above. Deactivated false lets an
				// employee created deactivated also log Deactivated. Other fields stay unset, so a
				// new employee named A yields Added, HomeLocationAdded and NameChanged from null
				// to A.
				old = new WcfEmployee
				{
					Id = update.Id,
					Deactivated = false,
					HomeLocationId = update.HomeLocationId,
				};
			}

			if(update.Deactivated && !old.Deactivated)
			{
				logs.Add(EmployeeLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(!update.Deactivated && old.Deactivated)
			{
				logs.Add(EmployeeLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(update.DisplayName != old.DisplayName)
			{
				logs.Add(EmployeeLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.DisplayName, update.DisplayName));
			}

			if(update.Language != old.Language)
			{
				// A null language on either side is written as the device-default text.
				logs.Add(EmployeeLogBuilder.LanguageChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Language?.ToString() ?? GUIStrings.DeviceDefault, update.Language?.ToString() ?? GUIStrings.DeviceDefault));
			}

			if(update.ImageUpdated != old.ImageUpdated)
			{
				logs.Add(EmployeeLogBuilder.ImageUpdatedChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			// A move is logged as two entries: removal tagged with the old location, then addition
			// with the new one.
			if(update.HomeLocationId != old.HomeLocationId)
			{
				logs.Add(EmployeeLogBuilder.HomeLocationRemoved(info.LogTime, info.EmployeeId, update.Id, old.HomeLocationId));
				logs.Add(EmployeeLogBuilder.HomeLocationAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(update.Carrier != old.Carrier)
			{
				logs.Add(EmployeeLogBuilder.CarrierChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(update.Email != old.Email)
			{
				logs.Add(EmployeeLogBuilder.EmailChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Email, update.Email));
			}

			if(update.CellPhone != old.CellPhone)
			{
				logs.Add(EmployeeLogBuilder.CellPhoneChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId));
			}

			if(update.CustomerId != old.CustomerId)
			{
				logs.Add(EmployeeLogBuilder.CustomIdChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.CustomerId, update.CustomerId));
			}

			if(update.UserName != old.UserName)
			{
				logs.Add(EmployeeLogBuilder.UsernameChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.UserName, update.UserName));
			}

			if(update.ShiftId != old.ShiftId)
			{
				// Shift ids are turned into names for the entry. An absent id, or a lookup that
				// yields null, is written as the event log's empty symbol.
				var shiftGetter = new Getters.WcfShiftGetter(info.DbConnection, null, null);

				var oldShift = old.ShiftId == null ? null : shiftGetter.GetByPrimaryKey(old.ShiftId.Value);
				var newShift = update.ShiftId == null ? null : shiftGetter.GetByPrimaryKey(update.ShiftId.Value);

				logs.Add(EmployeeLogBuilder.ShiftChanged(
					info.LogTime, 
					info.EmployeeId, 
					update.Id, 
					update.HomeLocationId, 
					old.ShiftId, 
					update.ShiftId, 
					oldShift == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : oldShift.Name, 
					newShift == null ? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL : newShift.Name));
			}

			if(update.Badge != old.Badge)
			{
				// Blank or whitespace-only badges count as no badge. Replacing one badge with
				// another logs Deleted then Added; a change between two blank values logs nothing.
				if(!string.IsNullOrWhiteSpace(old.Badge))
				{
					logs.Add(BadgeLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.Badge));
				}
				if(!string.IsNullOrWhiteSpace(update.Badge))
				{
					logs.Add(BadgeLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, update.Badge));
				}
			}

			// If an existing temporary badge changes both its number and its end time, the entries
			// are TemporaryDeleted, then TemporaryAccessTimeChanged, then TemporaryAdded from the
			// block below. A change to the end time alone yields only TemporaryAccessTimeChanged.
			if(old.TemporaryBadge != null)
			{
				if(update.TemporaryBadge == null || update.TemporaryBadge.Badge != old.TemporaryBadge.Badge)
				{
					logs.Add(BadgeLogBuilder.TemporaryDeleted(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.TemporaryBadge.Badge));
				}
				if(update.TemporaryBadge != null && update.TemporaryBadge.EndTime != old.TemporaryBadge.EndTime)
				{
					logs.Add(BadgeLogBuilder.TemporaryAccessTimeChanged(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, old.TemporaryBadge.EndTime, update.TemporaryBadge.EndTime));
				}
			}
			if(update.TemporaryBadge != null)
			{
				if(old.TemporaryBadge == null || update.TemporaryBadge.Badge != old.TemporaryBadge.Badge)
				{
					logs.Add(BadgeLogBuilder.TemporaryAdded(info.LogTime, info.EmployeeId, update.Id, update.HomeLocationId, update.TemporaryBadge.Badge, update.TemporaryBadge.EndTime));
				}
			}

			return logs;
		}
	}
}
