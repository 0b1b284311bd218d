using System.Collections.Generic;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Turns a personal tool update into audit entries stamped with the owner's home location.
    /// </summary>
    public static class PersonalToolChangeLogger
    {
        /// <summary>
        /// Returns all personaltool changes between the update and the info.
        /// If no previous is specified, assume adding new.
        /// </summary>
        /// <param name="update"></param>
        /// <param name="isDeleting"></param>
        /// <param name="previous">The previous state the PersonalTool was in before it was updated. If null, assume adding new</param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(this WcfPersonalTool update, bool isDeleting, WcfPersonalTool previous, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();

            // Local function so each branch looks up the home location of whichever owner applies
            // to it.
            int GetEmployeeHomeLocationId(int empId) => new EmployeeDb(info.DbConnection, true).GetById(empId).HomeLocationId;

            // log if the new state has deleted, even when the row is currently in DB, because of ON CASCADE
            if (isDeleting)
            {
                // A delete reads owner and part number from previous, so previous must not be null
                // when isDeleting is true.
                ret.Add(PersonalToolLogBuilder.Deleted(info.LogTime, info.EmployeeId, previous.OwnerId, GetEmployeeHomeLocationId(previous.OwnerId), update.Id, previous.PartNumber));
            }
            else // we are not deleting, so it's either added or changed
            {
                // After an owner change the entries are filed under the new owner's home location.
                int empHomeLocId = GetEmployeeHomeLocationId(update.OwnerId);

                // log if personaltool is new
                if (previous == null)
                {
                    ret.Add(PersonalToolLogBuilder.Added(info.LogTime, info.EmployeeId, update.OwnerId, empHomeLocId, update.Id, update.PartNumber));
                }
                else // log if properties have changed
                {
                    // Owner and part number are compared only for an existing tool; a new tool
                    // records both in its Added entry.
                    if (previous.OwnerId != update.OwnerId)
                        ret.Add(PersonalToolLogBuilder.OwnerChanged(info.LogTime, info.EmployeeId, update.OwnerId, empHomeLocId, update.Id));

                    if (previous.PartNumber != update.PartNumber)
                        ret.Add(PersonalToolLogBuilder.PartNumberChanged(info.LogTime, info.EmployeeId, update.OwnerId, empHomeLocId, update.Id,
                            update.PartNumber, previous.PartNumber));
                }
                // The null-conditional puts this outside the else, so a new tool with a
                // description or notes also gets a change entry whose old value is null.
                if (previous?.Description != update.Description)
                    ret.Add(PersonalToolLogBuilder.DescriptionChanged(info.LogTime, info.EmployeeId, update.OwnerId, empHomeLocId, update.Id,
                        update.Description, previous?.Description));

                if (previous?.Notes != update.Notes)
                    ret.Add(PersonalToolLogBuilder.NotesChanged(info.LogTime, info.EmployeeId, update.OwnerId, empHomeLocId, update.Id,
                        update.Notes, previous?.Notes));
            }

            return ret;
        }


    }
}
