/*
 * Writes PersonalTools rows with parameterised SQL and hands reads to a WcfPersonalToolGetter
 * built on the same connection. Add writes the ID returned by the insert back onto the tool's Id.
 * Update and Delete both key on that Id, so they work on the same object afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Database.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class PersonalToolsDb : IDbUpdaterFull<WcfPersonalTool>, IDbDelete<WcfPersonalTool>
    {
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// Created on first read of Getter and then reused, so a getter is built only if a read
        /// actually happens.
        /// </summary>
        private WcfPersonalToolGetter mGetter;

        private WcfPersonalToolGetter Getter
        {
            get
            {
                if (mGetter == null)
                    mGetter = new WcfPersonalToolGetter(mDbConnection);
                return mGetter;
            }
        }

        public PersonalToolsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;

            // Rejects any other engine at construction, before any query runs; the OUTPUT
            // INSERTED.ID clause in Add is SQL Server syntax.
            if(DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLServer)
                throw new NotSupportedException(string.Format("{0} ONLY!!!", DalFactory.SQLEngineType.SQLServer));
        }

        public void Add(WcfPersonalTool pTool)
        {
            const string QUERY = @"
            INSERT INTO PersonalTools
            (
                OwnerID,
                PartNumber,
                Description,
                Notes,
                StatusFlags
            )
            OUTPUT INSERTED.ID
            VALUES
            (
                @OwnerID,
                @PartNumber,
                @Description,
                @Notes,
                @StatusFlags
            )";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                AddParams(command, pTool);
                // The OUTPUT clause returns the new identity as the single scalar, which is stored
                // on the passed object; the unboxing cast needs the ID column to be int.
                pTool.Id = (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Overwrites every column except ID. The WHERE clause uses Id alone, so an Id with no
        /// matching row changes nothing and raises no error.
        /// </summary>
        public void Update(WcfPersonalTool pTool)
        {
            const string QUERY = @"
                UPDATE PersonalTools
                SET
                    OwnerID = @OwnerID,
                    PartNumber = @PartNumber,
                    Description = @Description,
                    Notes = @Notes,
                    StatusFlags = @StatusFlags
                    
                WHERE PersonalTools.ID = @targetId;";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                AddParams(command, pTool);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId",
                    System.Data.SqlDbType.Int, pTool.Id));
                command.ExecuteNonQuery();
            }
        }

        public void Delete(WcfPersonalTool pTool)
        {
            const string QUERY_BASE = @"DELETE FROM PersonalTools WHERE ID = @targetId";

            using (DbCommand cmd = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", System.Data.SqlDbType.Int, pTool.Id));

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Null strings are bound as DBNull so their columns store NULL. OwnerId and StatusFlags
        /// are bound as they are, StatusFlags as BigInt.
        /// </summary>
        private void AddParams(DbCommand command, WcfPersonalTool tool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@OwnerID",
                System.Data.SqlDbType.Int, tool.OwnerId));

            command.Parameters.Add(DalFactory.GetDbParameter("@PartNumber", System.Data.SqlDbType.NVarChar, tool.PartNumber ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@Description", System.Data.SqlDbType.NVarChar, tool.Description ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@Notes", System.Data.SqlDbType.NVarChar, tool.Notes ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@StatusFlags", System.Data.SqlDbType.BigInt, tool.StatusFlags));
       }

        /// <summary>
        /// Both reads go through the lazily created Getter on the same connection.
        /// </summary>
        public List<WcfPersonalTool> GetAll()
        {
            return Getter.GetAll();
        }

        public WcfPersonalTool GetById(int id)
        {
            return Getter.GetByPrimaryKey(id);
        }
    }
}
