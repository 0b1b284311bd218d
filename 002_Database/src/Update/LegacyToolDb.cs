/*
 * Records the link between a tool and its legacy ID and serial number by inserting one LegacyTools
 * row per call on the connection supplied at construction.
 */
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class LegacyToolDb
    {
        private readonly DbConnection mDbConnection;

        public LegacyToolDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfLegacyTool tool)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO LegacyTools
            (
                LegacyID,
                SerialNumber,
                ToolID
            )
            VALUES
            (
                @legacyId,
                @serialNumber,
                @toolId
            )", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@legacyId", SqlDbType.Int, tool.LegacyId));
                // The serial number is bound as fixed-length Char, while both IDs are bound as
                // Int.
                command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, tool.SerialNumber));
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, tool.ToolId));
                // ExecuteScalar's return value is ignored, so the call only runs the insert.
                command.ExecuteScalar();
            }
        }
    }
}
