/*
 * Stores status types, each of which refers to two custom text rows: one for its name and one for
 * its abbreviation. A CustomTextDb built on the same connection and key mode keeps the text rows
 * and the status type row in step. Add stores both texts before the status type so their IDs can
 * be written into it. UpdateSpecial adds changed texts, rewrites the row and then updates the text
 * contents. Delete removes the row before its texts. The list Add bulk copies rows and never
 * touches the texts, so those text rows must already be stored.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using System.Data.Common;
using System.Data;
using Database.Getters;

namespace Database.Update
{
    public class StatusTypeDb : IDbUpdater<WcfStatusType>, IDbUpdaterBulk<WcfStatusType>, IDbDelete<WcfStatusType>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Shares this instance's connection and key mode, so texts and status types follow the
        /// same ID rule.
        /// </summary>
        private readonly CustomTextDb mCustomTextDb;

        private readonly bool mUseIdentityPK;

        public StatusTypeDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
            mCustomTextDb = new CustomTextDb(dbConnection, mUseIdentityPK);
        }

        /// <summary>
        /// NameText and AbbrevText must be non-null. Their Ids are read after CustomTextDb.Add has
        /// run, so any ID it assigns reaches the new row.
        /// </summary>
        public void Add(WcfStatusType statusType)
        {
            mCustomTextDb.Add(statusType.NameText);
            mCustomTextDb.Add(statusType.AbbrevText);

            // In identity mode only the OUTPUT INSERTED.ID clause is added; the column list and
            // @StatusTypeID are the same in both modes.
            string addStatusType = @"INSERT INTO StatusTypes
            (
                ID,
                NameTextID,
                AbbrevTextID,
                Background,
                SupportedDevices,
                Protected,
                GenerateWarning,
                GenerateAlert,
                HideIssuedTool,
                ReturnClearPrompt,
                BlockSetPresent,
                AndonCustomBehavior,
                UndefinedState,
                IssueLockOut
            )

            " + (mUseIdentityPK ? @"
            OUTPUT INSERTED.ID
            " : string.Empty) + @"

            VALUES
            (
                @StatusTypeID,
                @NameTextID,
                @AbbrevTextID,
                @Background,
                @SupportedDevices,
                @Protected,
                @GenerateWarning,
                @GenerateAlert,
                @HideIssuedTool,
                @ReturnClearPrompt,
                @BlockSetPresent,
                @AndonCustomBehavior,
                @UndefinedState,
                @IssueLockOut
            );";

            using (DbCommand command = DalFactory.GetDbCommand(addStatusType, mDbConnection))
            {
                AddParams(command, statusType);
                command.Parameters.Add(DalFactory.GetDbParameter("@NameTextID", SqlDbType.Int, statusType.NameText.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@AbbrevTextID", SqlDbType.Int, statusType.AbbrevText.Id));

                if (mUseIdentityPK)
                {
                    // The generated ID is written back into statusType.
                    statusType.Id = (int)command.ExecuteScalar();
                }
                else
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Flattens Behavior into the GenerateWarning, GenerateAlert and HideIssuedTool columns the
        /// same way AddParams does. Each item needs non-null NameText, AbbrevText and Behavior, and
        /// the DataTable column names must match StatusTypes.
        /// </summary>
        public void Add(List<WcfStatusType> types)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("NameTextID", typeof(int));
                dt.Columns.Add("AbbrevTextID", typeof(int));
                dt.Columns.Add("Background", typeof(string));
                dt.Columns.Add("SupportedDevices", typeof(int));
                dt.Columns.Add("Protected", typeof(bool));
                dt.Columns.Add("GenerateWarning", typeof(bool));
                dt.Columns.Add("GenerateAlert", typeof(bool));
                dt.Columns.Add("HideIssuedTool", typeof(bool));
                dt.Columns.Add("ReturnClearPrompt", typeof(bool));
                dt.Columns.Add("BlockSetPresent", typeof(bool));
                dt.Columns.Add("AndonCustomBehavior", typeof(int));
                dt.Columns.Add("UndefinedState", typeof(bool));
                dt.Columns.Add("IssueLockOut", typeof(int));

                for (int i = 0; i < types.Count; i++)
                {
                    dt.Rows.Add(types[i].Id, types[i].NameText.Id, types[i].AbbrevText.Id, types[i].Background, types[i].SupportedDevices, types[i].Protected, types[i].Behavior.GetGenerateWarning(), types[i].Behavior.GetGenerateAlert(), types[i].Behavior.GetHideToolStatus(), types[i].ReturnClearPrompt, types[i].BlockSetPresent, types[i].AndonCustomBehavior, types[i].UndefinedState, types[i].IssueLockOut);
                }
                DalFactory.BulkInsert(mDbConnection, "StatusTypes", dt);
            }
        }

        //Set all parameters other than name and text id's
        private void AddParams(DbCommand command, WcfStatusType statusType)
        {
            // Used by both Add and UpdateSpecial. @StatusTypeID is the inserted ID in Add and the
            // WHERE key in UpdateSpecial.
            command.Parameters.Add(DalFactory.GetDbParameter("@StatusTypeID", SqlDbType.Int, statusType.Id));
            command.Parameters.Add(DalFactory.GetDbParameter("@Background", SqlDbType.Char, statusType.Background));
            command.Parameters.Add(DalFactory.GetDbParameter("@SupportedDevices", SqlDbType.Int, statusType.SupportedDevices));
            command.Parameters.Add(DalFactory.GetDbParameter("@Protected", SqlDbType.Bit, statusType.Protected));
            command.Parameters.Add(DalFactory.GetDbParameter("@GenerateWarning", SqlDbType.Bit, statusType.Behavior.GetGenerateWarning()));
            command.Parameters.Add(DalFactory.GetDbParameter("@GenerateAlert", SqlDbType.Bit, statusType.Behavior.GetGenerateAlert()));
            command.Parameters.Add(DalFactory.GetDbParameter("@HideIssuedTool", SqlDbType.Bit, statusType.Behavior.GetHideToolStatus()));
            command.Parameters.Add(DalFactory.GetDbParameter("@ReturnClearPrompt", SqlDbType.Bit, statusType.ReturnClearPrompt));
            command.Parameters.Add(DalFactory.GetDbParameter("@BlockSetPresent", SqlDbType.Bit, statusType.BlockSetPresent));
            command.Parameters.Add(DalFactory.GetDbParameter("@AndonCustomBehavior", SqlDbType.Int, statusType.AndonCustomBehavior));
            command.Parameters.Add(DalFactory.GetDbParameter("@UndefinedState", SqlDbType.Bit, statusType.UndefinedState));
            command.Parameters.Add(DalFactory.GetDbParameter("@IssueLockOut", SqlDbType.Int, statusType.IssueLockOut));
        }

        /// <summary>
        /// update carries the new values and previous the stored ones. previous is changed in
        /// place, and its text IDs are the ones written to the row, so it must hold both texts. A
        /// null text on update keeps the stored one: if update.NameText is null and
        /// previous.NameText.Id is 7, NameTextID stays 7.
        /// </summary>
        public void UpdateSpecial(WcfStatusType update, WcfStatusType previous)
        {
            //text is always unique, we always have to add a new text if it has a different ID than the previous
            if(update.AbbrevText != null && update.AbbrevText.Id != previous.AbbrevText.Id)
            {
                mCustomTextDb.Add(update.AbbrevText);
                previous.AbbrevText.Id = update.AbbrevText.Id; //adding a text can change the Id
            }
            if(update.NameText != null && update.NameText.Id != previous.NameText.Id)
            {
                mCustomTextDb.Add(update.NameText);
                previous.NameText.Id = update.NameText.Id; //adding a text can change the Id
            }

            // Runs after any new texts are added, so NameTextID and AbbrevTextID name text rows
            // that already exist.
            const string updateStatusType = @"UPDATE StatusTypes
            SET
                Background = @Background,
                NameTextID = @NameTextID,                
                AbbrevTextID = @AbbrevTextID,
                SupportedDevices = @SupportedDevices,
                Protected = @Protected,
                GenerateWarning = @GenerateWarning,
                GenerateAlert = @GenerateAlert,
                HideIssuedTool = @HideIssuedTool,
                ReturnClearPrompt = @ReturnClearPrompt,
                BlockSetPresent = @BlockSetPresent,
                AndonCustomBehavior = @AndonCustomBehavior,
                UndefinedState = @UndefinedState,
                IssueLockOut = @IssueLockOut
            WHERE ID = @StatusTypeID";

            using (DbCommand command = DalFactory.GetDbCommand(updateStatusType, mDbConnection))
            {
                AddParams(command, update);
                command.Parameters.Add(DalFactory.GetDbParameter("@NameTextID", SqlDbType.Int, previous.NameText.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@AbbrevTextID", SqlDbType.Int, previous.AbbrevText.Id));

                command.ExecuteNonQuery();
            }

            //handle updating the texts themselves
            if(update.NameText != null)
            {
                // Runs for every non-null text, including one just added above, so the text rows
                // end up with update's content whether or not their IDs changed.
                mCustomTextDb.Update(update.NameText);
            }
            if(update.AbbrevText != null)
            {
                mCustomTextDb.Update(update.AbbrevText);
            }
        }

        /// <summary>
        /// Deleting the row needs only statusType.Id; the texts are looked up only when one of them
        /// is missing.
        /// </summary>
        public void Delete(WcfStatusType statusType)
        {
            //delete the texts that will become unused after this StatusType is deleted
            if(statusType.NameText == null || statusType.AbbrevText == null)
            {
                //need texts for deleting them!
                WcfStatusType statusTypeFromDb = new WcfStatusTypeGetter(mDbConnection, null, null).GetByPrimaryKey(statusType.Id);
                // Both texts are replaced from the stored row, even if one was already set. When
                // no row has this ID, both become null and no text is deleted.
                statusType.NameText = statusTypeFromDb?.NameText;
                statusType.AbbrevText = statusTypeFromDb?.AbbrevText;
            }

            // The row goes first, so no status type still points at the texts when they are
            // removed.
            const string delete = @"DELETE FROM StatusTypes WHERE ID = @targetId";

            using (DbCommand command = DalFactory.GetDbCommand(delete, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, statusType.Id));
                command.ExecuteNonQuery();
            }

            //do the deleting of the texts only if they are not null
            if(statusType.NameText != null)
            {
                mCustomTextDb.Delete(statusType.NameText);
            }
            if(statusType.AbbrevText != null)
            {
                mCustomTextDb.Delete(statusType.AbbrevText);
            }
        }

    }
}
