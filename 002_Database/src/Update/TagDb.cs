/*
 * Stores, looks up and deletes tags, each a tag string with optional tool, location, master tool
 * and tracking IDs. Every operation is a parameterized command on the connection given to the
 * constructor. Every read goes through ExtractFromDataReader, which maps NULL columns to null IDs.
 * Single-row lookups return the first matching row or null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class TagDb
    {
        private readonly DbConnection mDbConnection;
        public TagDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// A WcfTag whose optional IDs are null is stored with those columns NULL.
        /// </summary>
        public void Add(WcfTag tag)
        {
            const string addCommandQuery =
@"INSERT INTO Tags
            (
                Tag,
                ToolID,
                LocationID,
                MasterToolID,
                TrackingID
            )
            VALUES
            (
                @tag,
                @toolId,
                @locationId,
                @masterToolID,
                @trackingID
            )";

            using (DbCommand addCommand = DalFactory.GetDbCommand(addCommandQuery, mDbConnection))
            {
                AddParameters(addCommand, tag);
                addCommand.ExecuteNonQuery();
            }
        }



        /// <summary>
        /// Each unset ID is passed as DBNull.Value so the column is written as NULL.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfTag tag)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag.Tag));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, tag.ToolId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, tag.LocationId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, tag.MasterToolID ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@trackingID", SqlDbType.Int, tag.TrackingID ?? (object)DBNull.Value));
        }



        /// <summary>
        /// Null or empty tags return without touching the database, but a whitespace-only tag is
        /// still sent, unlike in GetByTag. Every row holding this exact tag string is deleted.
        /// </summary>
        public void Delete(string tag)
        {
            if (string.IsNullOrEmpty(tag)) return;

            const string deleteQuery =
@"DELETE FROM Tags WHERE Tag = @tag";

            using (DbCommand deleteCommand = DalFactory.GetDbCommand(deleteQuery, mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));

                deleteCommand.ExecuteNonQuery();
            }
        }

        public WcfTag GetByTag(string tag)
        {
            // Null, empty or whitespace-only input returns null without running a query.
            if (string.IsNullOrWhiteSpace(tag)) return null;

            const string getCommand = @"SELECT * FROM Tags WHERE Tag = @tag";

            using (DbCommand cmd = DalFactory.GetDbCommand(getCommand, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, tag));
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    // Only the first row is read if several share the tag; when no row matches,
                    // null is returned.
                    if (!dr.Read()) return null;
                    return ExtractFromDataReader(dr);
                }
            }
        }

        /// <summary>
        /// Returns the first row with this tracking ID, or null. There is no ORDER BY, so when
        /// several rows match, the database decides which one comes back.
        /// </summary>
        public WcfTag GetByTrackingId(int id)
        {
            const string query =
@"SELECT * FROM Tags WHERE TrackingID = @id";

            using (DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (!dr.Read()) return null;
                    return ExtractFromDataReader(dr);
                }
            }
        }

        /// <summary>
        /// Reads the whole table into memory; an empty table gives an empty list, not null.
        /// </summary>
        public List<WcfTag> GetListOfAll()
        {
            const string getCommand = @"SELECT * FROM TAGS";

            using (DbCommand cmd = DalFactory.GetDbCommand(getCommand, mDbConnection))
            using (DbDataReader dr = cmd.ExecuteReader())
            {
                var tags = new List<WcfTag>();
                while (dr.Read())
                {
                    tags.Add(ExtractFromDataReader(dr));
                }
                return tags;
            }
        }

        /// <summary>
        /// Each optional column is checked for DBNull before conversion, so a NULL ID becomes null
        /// rather than throwing. A NULL Tag becomes an empty string through Convert.ToString.
        /// </summary>
        private static WcfTag ExtractFromDataReader(DbDataReader dr)
        {
            string tag = Convert.ToString(dr["Tag"]);
            int? toolId = !Convert.IsDBNull(dr["ToolID"]) ? new int?(Convert.ToInt32(dr["ToolID"])) : null;
            int? locationId = !Convert.IsDBNull(dr["LocationID"]) ? new int?(Convert.ToInt32(dr["LocationID"])) : null;
            int? masterToolId = !Convert.IsDBNull(dr["MasterToolID"]) ? new int?(Convert.ToInt32(dr["MasterToolID"])) : null;
            int? trackingId = !Convert.IsDBNull(dr["TrackingID"]) ? new int?(Convert.ToInt32(dr["TrackingID"])) : null;

            return new WcfTag(tag, toolId, locationId, masterToolId, trackingId);
        }

    }
}
