/*
 * Writes rows of the Automations table: a bulk insert from a list, a single insert, an update by
 * Id and a delete by Id. For the single insert, mUseIdentityPK decides how the key is set. Either
 * the database assigns the Id and it is copied back into the object, or the caller's Id is
 * inserted as given.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class AutomationDb : IDbUpdaterFull<WcfAutomation>, IDbUpdaterBulk<WcfAutomation>
    {
        #region Constructors
        /// <summary>
        /// useIdentityPK affects only the single-item Add; Update and Delete always match on the
        /// object's Id.
        /// </summary>
        public AutomationDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }
        #endregion

        #region Interface Methods

        /// <summary>
        /// The bulk path always includes the Id column, whatever mUseIdentityPK says, so the rows
        /// carry their given ids into BulkInsert.
        /// </summary>
        public void Add(List<WcfAutomation> automations)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("Id", typeof(int));
                dataTable.Columns.Add("Name", typeof(string));
                dataTable.Columns.Add("TriggerAction", typeof(int));
                dataTable.Columns.Add("ConditionalSerialized", typeof(string));
                dataTable.Columns.Add("ActionSerialized", typeof(string));

                for (int i = 0; i < automations.Count; ++i)
                {
                    dataTable.Rows.Add(
                        automations[i].Id,
                        automations[i].Name,
                        automations[i].TriggerAction,
                        automations[i].ConditionalSerialized,
                        automations[i].ActionSerialized);
                }
                DalFactory.BulkInsert(mDbConnection, "Automations", dataTable);
            }
        }

        public void Add(WcfAutomation automation)
        {
            using(DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO Automations
            (
                " + (mUseIdentityPK ? string.Empty : "Id, ") + @"
                Name,
                TriggerAction,
                ConditionalSerialized,
                ActionSerialized
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.Id" : string.Empty ) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") + @"
                @name,
                @triggerAction,
                @conditionalSerialized,
                @actionSerialized
            )", mDbConnection))
            {
                AddParameters(command, automation);
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, automation.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    automation.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Overwrites all four non-key columns of the row whose Id equals automation.Id; an Id with
        /// no row changes nothing.
        /// </summary>
        public void Update(WcfAutomation automation)
        {
            using(DbCommand command = DalFactory.GetDbCommand(
                @"UPDATE Automations
            SET
                Name = @name,
                TriggerAction = @triggerAction,
                ConditionalSerialized = @conditionalSerialized,
                ActionSerialized = @actionSerialized
            WHERE Automations.Id = @targetId", mDbConnection))
            {
                AddParameters(command, automation);

                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", System.Data.SqlDbType.Int, automation.Id));

                command.ExecuteNonQuery();
            }
        }

        public void Delete(int automationId)
        {
            using(DbCommand command = DalFactory.GetDbCommand(
                @"DELETE FROM Automations WHERE Automations.Id = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", System.Data.SqlDbType.Int, automationId));

                command.ExecuteNonQuery();
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Adds the four value parameters that Add and Update share; key parameters are added by
        /// each caller.
        /// </summary>
        private void AddParameters(DbCommand command, WcfAutomation automation)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, automation.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@triggerAction", SqlDbType.Int, automation.TriggerAction));
            command.Parameters.Add(DalFactory.GetDbParameter("@conditionalSerialized", SqlDbType.NVarChar, automation.ConditionalSerialized));
            command.Parameters.Add(DalFactory.GetDbParameter("@actionSerialized", SqlDbType.NVarChar, automation.ActionSerialized));
        }
        #endregion

        #region Private Fields

        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Set once in the constructor and read only by the single-item Add.
        /// </summary>
        private readonly bool mUseIdentityPK;
        #endregion
    }
}
