/*
 * Stores and reads notification subscriptions in the Notifications table, each row linking a
 * source location to one employee or group for one status, for all statuses, or for alerts, by
 * email or by text. Callers mostly use WcfNotificationUpdate, which folds a destination's rows
 * into one record. Add(WcfNotificationUpdate) flattens an update into rows, and
 * ReadUpdateListFromDataReader folds rows sorted by source, employee and group back into updates.
 * Update replaces a destination's rows by deleting them and then re-adding. GetRecipientsForEvent
 * works out which employees to contact for a status at a location, expanding groups to their
 * members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System.Linq;

namespace Database.Update
{
    /// <summary>
    /// Class to update notifications to the Database.
    /// </summary>
    public class NotificationsDb : IDbUpdater<WcfNotification>, IDbUpdaterBulk<WcfNotification>
    {
        #region MEMBERS
        /// <summary>
        /// The connection comes from the caller and is never opened, closed or disposed in this
        /// class, so its lifetime and open state stay with the caller.
        /// </summary>
        readonly DbConnection mDbConnection;
        private bool mUseIdentityPK;
        /// <summary>
        /// Sorting by source, then employee, then group keeps all rows for one source and
        /// destination next to each other, which the folding in ReadUpdateListFromDataReader
        /// depends on; the other queries repeat the same ordering inline.
        /// </summary>
        private const string ORDER_BY_CLAUSE = "ORDER BY SourceLocationID, DestEmployeeID, DestGroupID";
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Notification constructor
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="useIdentityPK"></param>
        public NotificationsDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }
        #endregion

        #region IDbAdd implementation
        /// <summary>
        /// Adds a list of notifications to the Database
        /// </summary>
        /// <param name="notifications"></param>
        public void Add(List<WcfNotification> notifications)
        {
            // The in-memory table has the same eight column names and types that the single-row
            // insert fills, with no ID column, so the bulk load and the single insert write the
            // same shape of row.
            using (var dt = new DataTable())
            {
                dt.Columns.Add("SourceLocationID", typeof(int));
                dt.Columns.Add("DestEmployeeID", typeof(int));
                dt.Columns.Add("DestGroupID", typeof(int));
                dt.Columns.Add("StatusID", typeof(int));
                dt.Columns.Add("AllStatuses", typeof(bool));
                dt.Columns.Add("Alerts", typeof(bool));
                dt.Columns.Add("SendEmail", typeof(bool));
                dt.Columns.Add("SendText", typeof(bool));

                // One table row per notification, in list order; an empty list still produces an
                // empty table, which is handed to the bulk insert.
                foreach (WcfNotification notification in notifications)
                {
                    dt.Rows.Add
                    (
                        new object[]
                        {
                        notification.SourceLocationId,
                        notification.DestEmployeeId,
                        notification.DestGroupId,
                        notification.StatusId,
                        notification.AllStatuses,
                        notification.Alerts,
                        notification.SendEmail,
                        notification.SendText
                        }
                    );
                }
                DalFactory.BulkInsert(mDbConnection, "Notifications", dt);
            }
        }

        /// <summary>
        /// Adds a single notification to the Database.
        /// </summary>
        /// <param name="notification"></param>
        public void Add(WcfNotification notification)
        {
            // Parameterised insert of one row. Destination and status ids are nullable, so a group
            // subscription carries NULL for DestEmployeeID, and an all-statuses or alerts
            // subscription carries NULL for StatusID.
            using (var dbCommand = DalFactory.GetDbCommand(@"INSERT INTO Notifications
            (
                SourceLocationID,
                DestEmployeeID,
                DestGroupID,
                StatusID,
                AllStatuses,
                Alerts,
                SendEmail,
                SendText
            )

            VALUES
            (
                @sourceLocationId,
                @destEmployeeId,
                @destGroupId,
                @statusId,
                @allStatuses,
                @alerts,
                @sendEmail,
                @sendText
            )", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@sourceLocationId", SqlDbType.Int, notification.SourceLocationId));
                // Null values are replaced with DBNull.Value because an ADO.NET parameter whose
                // Value is null is treated as not supplied rather than as SQL NULL.
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, notification.DestEmployeeId ?? (object)DBNull.Value));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destGroupId", SqlDbType.Int, notification.DestGroupId ?? (object)DBNull.Value));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@statusId", SqlDbType.Int, notification.StatusId ?? (object)DBNull.Value));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@allStatuses", SqlDbType.Bit, notification.AllStatuses));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@alerts", SqlDbType.Bit, notification.Alerts));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@sendEmail", SqlDbType.Bit, notification.SendEmail));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@sendText", SqlDbType.Bit, notification.SendText));

                dbCommand.ExecuteNonQuery();
            }
        }
        #endregion

        #region IDbAdd and IDbUpdater implementations
        /// <summary>
        /// Translates a notification update into individual notifications, then saves all to the database
        /// </summary>
        /// <param name="mUpdate">NotificationUpdate object</param>
        public void Add(WcfNotificationUpdate mUpdate)
        {
            // Email and text are expanded independently, and every row shares the update's source
            // and destination ids. For example, EmailAlerts true, EmailEvents {A, B} and
            // TextAllStatuses true produce four inserts: an email alert row, email rows with
            // StatusID A and with StatusID B, and one text all-statuses row. Each row goes through
            // the single-row Add as its own command.
            WcfNotification notification;

            //convert the flattened list of notifications into individual notifications and update the database
            //email notifications override all text notifications
            if (mUpdate.EmailAllStatuses == true)
            {
                // An all-statuses email row already covers alerts and every single status, so the
                // else branch, which holds EmailAlerts and EmailEvents, is skipped entirely.
                notification = new WcfNotification
                {
                    SourceLocationId = mUpdate.SourceLocationId,
                    DestEmployeeId = mUpdate.DestEmployeeId,
                    DestGroupId = mUpdate.DestGroupId,
                    StatusId = null,
                    AllStatuses = true,
                    Alerts = false,
                    SendEmail = true,
                    SendText = false,
                };
                Add(notification);
            }
            else
            {
                // Alerts and specific statuses are not exclusive: an alert row and any number of
                // per-status rows can all be written for email.
                if (mUpdate.EmailAlerts == true)
                {
                    notification = new WcfNotification
                    {
                        SourceLocationId = mUpdate.SourceLocationId,
                        DestEmployeeId = mUpdate.DestEmployeeId,
                        DestGroupId = mUpdate.DestGroupId,
                        StatusId = null,
                        AllStatuses = false,
                        Alerts = true,
                        SendEmail = true,
                        SendText = false,
                    };
                    Add(notification);
                }

                // Each listed status becomes its own row, with StatusID set to the enum's integer
                // value; nothing here removes duplicates from EmailEvents.
                foreach (ToolStatuses EmailEvent in mUpdate.EmailEvents)
                {
                    notification = new WcfNotification
                    {
                        SourceLocationId = mUpdate.SourceLocationId,
                        DestEmployeeId = mUpdate.DestEmployeeId,
                        DestGroupId = mUpdate.DestGroupId,
                        StatusId = (int?)EmailEvent,
                        AllStatuses = false,
                        Alerts = false,
                        SendEmail = true,
                        SendText = false,
                    };
                    Add(notification);
                }
            }

            // Text follows the same precedence as email and is evaluated whatever the email branch
            // did, so a single update can yield rows for both channels.
            if (mUpdate.TextAllStatuses == true)
            {
                notification = new WcfNotification
                {
                    SourceLocationId = mUpdate.SourceLocationId,
                    DestEmployeeId = mUpdate.DestEmployeeId,
                    DestGroupId = mUpdate.DestGroupId,
                    StatusId = null,
                    AllStatuses = true,
                    Alerts = false,
                    SendEmail = false,
                    SendText = true,
                };
                Add(notification);
            }
            else
            {
                if (mUpdate.TextAlerts == true)
                {
                    notification = new WcfNotification
                    {
                        SourceLocationId = mUpdate.SourceLocationId,
                        DestEmployeeId = mUpdate.DestEmployeeId,
                        DestGroupId = mUpdate.DestGroupId,
                        StatusId = null,
                        AllStatuses = false,
                        Alerts = true,
                        SendEmail = false,
                        SendText = true,
                    };
                    Add(notification);
                }
                // Per-status text rows mirror the email ones, with SendText set instead of
                // SendEmail.
                foreach (ToolStatuses TextEvent in mUpdate.TextEvents)
                {
                    notification = new WcfNotification
                    {
                        SourceLocationId = mUpdate.SourceLocationId,
                        DestEmployeeId = mUpdate.DestEmployeeId,
                        DestGroupId = mUpdate.DestGroupId,
                        StatusId = (int?)TextEvent,
                        AllStatuses = false,
                        Alerts = false,
                        SendEmail = false,
                        SendText = true,
                    };
                    Add(notification);
                }
            }
        }

        /// <summary>
        /// Updates a notification object - deletes all notifications for a given source and then adds updated notifications based on the notification update.
        /// </summary>
        /// <param name="notification"></param>
        public void Update(WcfNotificationUpdate notification)
        {
            // Updates with neither destination are rejected before the database is touched,
            // because the delete below matches on a destination id and the rows added afterwards
            // would have no target.
            if (!notification.DestEmployeeId.HasValue && !notification.DestGroupId.HasValue)
            {
                throw new ArgumentException("Notification must have a valid destination");
            }

            // Deleting first and then re-adding makes the update a full replacement: any status or
            // channel no longer present in the update is dropped. Without the delete, every call
            // would duplicate the rows that are kept.
            DeleteForSourceAndDestination(notification);
            Add(notification);
        }
        #endregion

        #region IDbDelete implementation
        /// <summary>
        /// Deletes any notifications associated with a group by ID. Option to return deleted items as a notification update.
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> DeleteForGroup(int groupId, bool returnDeletedItems)
        {
            // The clause text is a constant passed to a shared helper, and the id travels
            // separately as the @targetID parameter, which both helpers bind.
            var whereClause = "WHERE DestGroupID = @targetID";
            if (returnDeletedItems)
            {
                // The deleted rows come back folded into updates, one per source and destination,
                // each with Delete set to true.
                return DeleteWithTargetIdWhereClauseAndReturnDeleted(whereClause, groupId);
            }
            else
            {

                DeleteWithTargetIdWhereClause(whereClause, groupId);
                // When the deleted items are not requested, an empty list is returned rather than
                // null, so callers can iterate over the result either way.
                return new List<WcfNotificationUpdate>(0);
            }
        }

        /// <summary>
        /// Deletes any notifications associated with an employee by ID. Option to return deleted items as a notification update.
        /// </summary>
        /// <param name="employeeId"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> DeleteForEmployee(int employeeId, bool returnDeletedItems)
        {
            // Only rows addressed directly to the employee are removed; group rows for groups the
            // employee belongs to are left in place.
            var whereClause = "WHERE DestEmployeeId = @targetID";
            if (returnDeletedItems)
            {
                return DeleteWithTargetIdWhereClauseAndReturnDeleted(whereClause, employeeId);
            }
            else
            {
                DeleteWithTargetIdWhereClause(whereClause, employeeId);
                return new List<WcfNotificationUpdate>(0);
            }
        }

        /// <summary>
        /// Deletes any notifications associated with a location by ID. Option to return deleted items as a notification update.
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> DeleteForLocation(int locationId, bool returnDeletedItems)
        {
            // Removes every subscription whose source is this location, across all employee and
            // group destinations.
            var whereClause = "WHERE SourceLocationId = @targetID";
            if (returnDeletedItems)
            {
                return DeleteWithTargetIdWhereClauseAndReturnDeleted(whereClause, locationId);
            }
            else
            {
                DeleteWithTargetIdWhereClause(whereClause, locationId);
                return new List<WcfNotificationUpdate>(0);
            }
        }

        /// <summary>
        /// Deletes any notifications associated with a source location and destination.
        /// </summary>
        /// <param name="source"></param>
        public void DeleteForSourceAndDestination(WcfNotificationUpdate source)
        {
            // A row matches when its source equals the update's and either its employee id or its
            // group id equals the matching value. A NULL parameter compares as unknown and never
            // matches, so only the supplied destination counts. For example, source 5 with
            // employee 7 and no group deletes a row (5, 7, NULL) but not a row (5, NULL, 3).
            using (var dbCommand = DalFactory.GetDbCommand(@"DELETE
                FROM Notifications
                WHERE SourceLocationID = @sourceLocationId AND ((DestEmployeeID IS NOT NULL AND DestEmployeeID = @destEmployeeId) OR (DestGroupID IS NOT NULL AND DestGroupID = @destGroupId)) 
                ", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@sourceLocationId", SqlDbType.Int, source.SourceLocationId));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, source.DestEmployeeId ?? (object)DBNull.Value));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destGroupId", SqlDbType.Int, source.DestGroupId ?? (object)DBNull.Value));

                dbCommand.ExecuteNonQuery();
            }
        }
        #endregion

        #region IDbQuery implementation
        /// <summary>
        /// Queries the Database and gets a list of notifications
        /// </summary>
        /// <returns></returns>
        public List<WcfNotification> GetListOfAll()
        {
            // Returns the flat rows, one WcfNotification per row, rather than folded updates.
            using (var dbCommand = DalFactory.GetDbCommand($"SELECT * FROM Notifications {ORDER_BY_CLAUSE}", mDbConnection))
            {
                using (var dataReader = dbCommand.ExecuteReader())
                {
                    return ReadListFromDataReader(dataReader);
                }
            }
        }


        /// <summary>
        /// Get a list of recipients for a notification event (employees and groups) 
        /// with the specified status and location ID.
        /// </summary>
        /// <returns>List of NotificationOut containing Email/SMS info for employees and groups</returns>
        public List<NotificationOut> GetRecipientsForEvent(ToolStatuses status, int locationId)
        {
            // The CTE keeps rows whose source is listed as an ancestor of @locationId in
            // LocationsClosure and that either name the status, cover all statuses, or subscribe
            // to alerts when the status type has GenerateAlert set. The LEFT JOIN keeps the first
            // two kinds of match even without a StatusTypes row. The first SELECT expands group
            // rows to each member employee, the second takes employee rows directly, and UNION
            // drops identical result rows. Each branch keeps only employees with an email address
            // for an email row or a cell phone for a text row.
            using (var dbCommand = DalFactory.GetDbCommand(
            @"WITH Notifications_CTE (SourceLocationID, DestEmployeeID, DestGroupID, SendEmail, SendText)
            AS
            (
            SELECT
                SourceLocationID,
	            DestEmployeeID,
	            DestGroupID,
	            SendEmail,
	            SendText
            FROM Notifications n
            INNER JOIN LocationsClosure lc ON n.SourceLocationID = lc.Ancestor
            LEFT JOIN StatusTypes st ON @status = st.ID
            WHERE (n.StatusID = @status OR n.AllStatuses = 1 OR (n.Alerts = 1 AND st.GenerateAlert = 1)) AND
	              lc.Descendant = @locationId
            )

            SELECT
            notif.SourceLocationID AS Source,
            notif.DestEmployeeID AS DestEmp,
            notif.DestGroupID AS DestGroup,
            emp.Email AS Email,
            emp.Carrier AS Carrier,
            emp.CellPhone AS CellPhone,
            notif.SendEmail AS SendEmail,
            notif.SendText AS SendText
            FROM
            Notifications_CTE notif
            INNER JOIN Groups ON groups.ID = notif.DestGroupID
            INNER JOIN Employees_Groups eg ON eg.GroupId = groups.ID
            INNER JOIN Employees emp ON emp.ID = eg.EmployeeId
            WHERE (notif.SendEmail = 1 AND emp.Email IS NOT NULL) OR
	              (notif.SendText = 1 AND emp.CellPhone IS NOT NULL)

            UNION

            SELECT
            notif.SourceLocationID,
            notif.DestEmployeeID,
            notif.DestGroupID,
            emp.Email,
            emp.Carrier,
            emp.CellPhone,
            notif.SendEmail,
            notif.SendText
            FROM
            Notifications_CTE notif
            INNER JOIN Employees emp ON emp.ID = notif.DestEmployeeID
            WHERE (notif.SendEmail = 1 AND emp.Email IS NOT NULL) OR
	              (notif.SendText = 1 AND emp.CellPhone IS NOT NULL)", mDbConnection))
            {
                // @status is bound as the enum's integer value, the same form in which Add stores
                // StatusID.
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@status", SqlDbType.Int, (int)status));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));


                var notifList = new List<NotificationOut>();
                using (var dataReader = dbCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // A missing email or cell phone becomes null and a missing carrier becomes
                        // 0. The destination ids are read as nullable because either one may be
                        // NULL on a subscription row.
                        notifList.Add(
                            new NotificationOut
                            {
                                SourceId = Convert.ToInt32(dataReader["Source"]),
                                DestEmployeeId = Convert.IsDBNull(dataReader["DestEmp"]) ? (int?)null : Convert.ToInt32(dataReader["DestEmp"]),
                                DestGroupId = Convert.IsDBNull(dataReader["DestGroup"]) ? (int?)null : Convert.ToInt32(dataReader["DestGroup"]),
                                EmailAddress = Convert.IsDBNull(dataReader["Email"]) ? null : Convert.ToString(dataReader["Email"]),
                                Carrier = Convert.IsDBNull(dataReader["Carrier"]) ? 0 : Convert.ToInt32(dataReader["Carrier"]),
                                CellPhone = Convert.IsDBNull(dataReader["CellPhone"]) ? null : Convert.ToString(dataReader["CellPhone"]),
                                SendEmail = Convert.ToBoolean(dataReader["SendEmail"])
                            }
                        );
                    }
                }

                return notifList;
            }
        }


        /// <summary>
        /// Gets all notifications for a source location and destination and returns as a notification update.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public WcfNotificationUpdate GetForSourceAndDestination(WcfNotificationUpdate source)
        {
            // Rows are matched with the same employee-or-group rule as
            // DeleteForSourceAndDestination and then folded. Only the first folded update is
            // returned, and the result is null when no row matches.
            using (var dbCommand = DalFactory.GetDbCommand(
                @"SELECT * 
                FROM Notifications n
                WHERE n.SourceLocationID = @sourceLocationId AND ((DestEmployeeID IS NOT NULL AND DestEmployeeID = @destEmployeeId) OR (DestGroupID IS NOT NULL AND DestGroupID = @destGroupId))
                ORDER BY SourceLocationID, DestEmployeeID, DestGroupID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@sourceLocationId", SqlDbType.Int, source.SourceLocationId));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, source.DestEmployeeId ?? (object)DBNull.Value));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destGroupId", SqlDbType.Int, source.DestGroupId ?? (object)DBNull.Value));

                using (var dataReader = dbCommand.ExecuteReader())
                {
                    return ReadUpdateListFromDataReader(dataReader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets all notifications for a source location and returns as a notification update.
        /// </summary>
        /// <param name="sourceLocationId"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> GetForSourceLocation(int sourceLocationId)
        {
            // One folded update is returned for each destination of this source, because the
            // ordering keeps each destination's rows together.
            using (var dbCommand = DalFactory.GetDbCommand(
                @"SELECT * 
                FROM Notifications n
                WHERE n.SourceLocationID = @sourceLocationId
                ORDER BY SourceLocationID, DestEmployeeID, DestGroupID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@sourceLocationId", SqlDbType.Int, sourceLocationId));

                using (var dataReader = dbCommand.ExecuteReader())
                {
                    return ReadUpdateListFromDataReader(dataReader);
                }
            }
        }

        /// <summary>
        /// Gets all notifications for a destionation employee and returns as a notification update.
        /// </summary>
        /// <param name="destEmployeeId"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> GetForEmployee(int destEmployeeId)
        {
            // The employee's own subscriptions and those of every group the employee belongs to
            // are read by two queries and concatenated, not merged. The same source can therefore
            // appear once for the employee and again for each group.
            List<WcfNotificationUpdate> notificationUpdateList;

            using (var dbCommand = DalFactory.GetDbCommand(
                 @"SELECT * 
                FROM Notifications n
                WHERE n.DestEmployeeID = @destEmployeeId
                ORDER BY SourceLocationID, DestEmployeeID, DestGroupID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, destEmployeeId));

                using (var dataReader = dbCommand.ExecuteReader())
                {
                    notificationUpdateList = ReadUpdateListFromDataReader(dataReader);
                }
            }

            // The join adds Employees_Groups columns to SELECT *, but the reader looks up columns
            // by name, so folding still uses the Notifications fields.
            using (var dbCommand = DalFactory.GetDbCommand(
                @"SELECT * 
                FROM Notifications n
                INNER JOIN Employees_Groups eg ON n.DestGroupID = eg.GroupID
                WHERE eg.EmployeeID = @destEmployeeId
                ORDER BY SourceLocationID, DestEmployeeID, DestGroupID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, destEmployeeId));
                
                using (var dataReader = dbCommand.ExecuteReader())
                {
                    // Group entries keep DestGroupId and carry no employee id, so callers can tell
                    // which entries come from group membership.
                    notificationUpdateList.AddRange(ReadUpdateListFromDataReader(dataReader));
                }
            }

            return notificationUpdateList;
        }

        /// <summary>
        /// Gets all notifications for a destination group and returns as a notification update.
        /// </summary>
        /// <param name="destGroupId"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> GetForGroup(int destGroupId)
        {
            // Returns only subscriptions addressed to the group itself; members' own employee
            // subscriptions are not included.
            using (var dbCommand = DalFactory.GetDbCommand(
                 @"SELECT * 
                FROM Notifications n
                WHERE n.DestGroupID = @destGroupId
                ORDER BY SourceLocationID, DestEmployeeID, DestGroupID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@destGroupId", SqlDbType.Int, destGroupId));

                using (var dataReader = dbCommand.ExecuteReader())
                {
                    return ReadUpdateListFromDataReader(dataReader);
                }
            }
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Deletes all notifications with the target ID using the where clause.
        /// </summary>
        /// <param name="whereClause"></param>
        /// <param name="targetId"></param>
        private void DeleteWithTargetIdWhereClause(string whereClause, int targetId)
        {
            // The where clause is spliced into the SQL text and must refer to @targetID, the only
            // parameter bound here; every matching row is removed in one statement.
            using (var dbCommand = DalFactory.GetDbCommand($"DELETE FROM Notifications {whereClause}", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetID", SqlDbType.Int, targetId));
                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes all notifications with the target ID using the where clause and returns the deleted items as a notification update.
        /// </summary>
        /// <param name="whereClause"></param>
        /// <param name="targetId"></param>
        /// <returns></returns>
        private List<WcfNotificationUpdate> DeleteWithTargetIdWhereClauseAndReturnDeleted(string whereClause, int targetId)
        {
            // A T-SQL table variable captures the removed rows through OUTPUT DELETED.*, which
            // fills columns by position, so its nine columns must follow the Notifications column
            // order. The final SELECT returns them sorted by source, employee and group, which
            // lets ReadUpdateListFromDataReader fold them.
            using (var dbCommand = DalFactory.GetDbCommand(
                @"DECLARE @deletedTemp TABLE
                (
                    ID  int,
                    SourceLocationID int,
                    DestEmployeeID int NULL,
                    DestGroupID int NULL,
                    StatusID int,
                    AllStatuses bit,
                    Alerts bit,
                    SendEmail bit,
                    SendText bit
                );

                DELETE FROM Notifications
                OUTPUT DELETED.* INTO @deletedTemp
                " + whereClause + @";

                SELECT * FROM @deletedTemp ORDER BY SourceLocationID, DestEmployeeID, DestGroupID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@targetID", SqlDbType.Int, targetId));
                using (var dataReader = dbCommand.ExecuteReader())
                {
                    // Passing true marks every returned update as deleted.
                    return ReadUpdateListFromDataReader(dataReader, true);
                }
            }
        }

        /// <summary>
        /// Reads a list of notifications from a data reader.
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public List<WcfNotification> ReadListFromDataReader(DbDataReader dr)
        {
            var notifList = new List<WcfNotification>();
            while (dr.Read())
            {
                var temp = new WcfNotification();
                temp.SourceLocationId = Convert.ToInt32(dr["SourceLocationID"]);

                // DestGroupID is read only when DestEmployeeID is NULL, so each row is taken to
                // have exactly one destination; a NULL StatusID leaves StatusId unset.
                if (!Convert.IsDBNull(dr["DestEmployeeID"]))
                {
                    temp.DestEmployeeId = Convert.ToInt32(dr["DestEmployeeID"]);
                }
                else
                {
                    temp.DestGroupId = Convert.ToInt32(dr["DestGroupID"]);
                }

                if (!Convert.IsDBNull(dr["StatusID"]))
                {
                    temp.StatusId = Convert.ToInt32(dr["StatusID"]);
                }

                temp.AllStatuses = Convert.ToBoolean(dr["AllStatuses"]);
                temp.Alerts = Convert.ToBoolean(dr["Alerts"]);
                temp.SendEmail = Convert.ToBoolean(dr["SendEmail"]);
                temp.SendText = Convert.ToBoolean(dr["SendText"]);

                notifList.Add(temp);
            }
            return notifList;
        }

        /// <summary>
        /// Reads notifications from a data reader and returns notification updates.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="deleted"></param>
        /// <returns></returns>
        public List<WcfNotificationUpdate> ReadUpdateListFromDataReader(DbDataReader dr, bool deleted = false)
        {
            // Rows arrive sorted, so each source and destination forms a run, and one update is
            // built per run from its rows' flags and statuses. For example, the rows (5, employee
            // 7, alerts, email), (5, employee 7, status 3, text) and (5, group 2, all statuses,
            // email) yield two updates: employee 7 with EmailAlerts and TextEvents [3], then group
            // 2 with EmailAllStatuses. Unsorted input would split one destination into several
            // updates.
            var updateList = new List<WcfNotificationUpdate>();
            // Holds the update being filled. A fresh temp is built for every row but is kept only
            // when it starts a new run.
            WcfNotificationUpdate lastNotification = null;

            //with update notifications, we have to read in the flattened notifications, sort them, and package it in a notification update
            List<ToolStatuses> textEvents = new List<ToolStatuses>();
            // Events for the current run are gathered here, copied into arrays when the run ends,
            // and then cleared. The lists are reused, so the new array made by ToArray is what
            // keeps earlier updates' events intact.
            List<ToolStatuses> emailEvents = new List<ToolStatuses>();
            while (dr.Read())
            {
                var temp = new WcfNotificationUpdate();
                temp.SourceLocationId = Convert.ToInt32(dr["SourceLocationID"]);

                if (!Convert.IsDBNull(dr["DestEmployeeID"]))
                {
                    temp.DestEmployeeId = Convert.ToInt32(dr["DestEmployeeID"]);
                }
                else
                {
                    temp.DestGroupId = Convert.ToInt32(dr["DestGroupID"]);
                }

                // Delete is set on every row's object, so it reaches the kept update whichever row
                // opens the run.
                temp.Delete = deleted;

                //last notification will be null the first time around just so we set it to the current one if it is
                if (lastNotification == null)
                {
                    lastNotification = temp;
                }

                //If the last notification source or destination does not match this one, we have to save off the lastnotification and make a note for later to compile the text and email events list
                if (lastNotification.SourceLocationId != temp.SourceLocationId ||
                    lastNotification.DestGroupId != temp.DestGroupId ||
                    lastNotification.DestEmployeeId != temp.DestEmployeeId)
                {
                    // The finished run receives only its own events here, because the current
                    // row's flags and status have not been added yet; they are applied below,
                    // after the switch.
                    lastNotification.TextEvents = textEvents.ToArray();
                    lastNotification.EmailEvents = emailEvents.ToArray();

                    emailEvents.Clear();
                    textEvents.Clear();

                    updateList.Add(lastNotification);
                    // The current row starts the new run, and the flag and event checks below
                    // apply to it.
                    lastNotification = temp;
                }

                // Flags are set on the run's update, not on temp, and are only ever switched on,
                // so one matching row anywhere in the run is enough. A row with both SendEmail and
                // SendText set raises both channel flags.
                if (Convert.ToBoolean(dr["AllStatuses"]) && Convert.ToBoolean(dr["SendEmail"]))
                {
                    lastNotification.EmailAllStatuses = true;
                }

                if (Convert.ToBoolean(dr["AllStatuses"]) && Convert.ToBoolean(dr["SendText"]))
                {
                    lastNotification.TextAllStatuses = true;
                }

                if (Convert.ToBoolean(dr["Alerts"]) && Convert.ToBoolean(dr["SendEmail"]))
                {
                    lastNotification.EmailAlerts = true;
                }

                if (Convert.ToBoolean(dr["Alerts"]) && Convert.ToBoolean(dr["SendText"]))
                {
                    lastNotification.TextAlerts = true;
                }

                // Per-status rows add their status to the email list, the text list, or both,
                // depending on the channel bits.
                if (!Convert.IsDBNull(dr["StatusID"]))
                {
                    var tempEvent = (ToolStatuses)Convert.ToInt32(dr["StatusID"]);

                    if (Convert.ToBoolean(dr["SendEmail"]))
                    {
                        emailEvents.Add(tempEvent);
                    }
                    if (Convert.ToBoolean(dr["SendText"]))
                    {
                        textEvents.Add(tempEvent);
                    }
                }
            }

            //clean up after we have gone through the whole list - add the last object and compile the event list
            if (lastNotification != null)
            {
                lastNotification.TextEvents = textEvents.ToArray();
                lastNotification.EmailEvents = emailEvents.ToArray();

                updateList.Add(lastNotification);
            }

            // With no rows, lastNotification stays null and an empty list is returned.
            return updateList;
        }
        #endregion
    }
}
