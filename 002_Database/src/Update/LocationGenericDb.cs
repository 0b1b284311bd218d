/*
 * Reads and writes rows of the LocationGenerics table (ID, Name, Types) over the DbConnection
 * passed in, and maps them to WcfLocationGeneric. Single-row Add and Update bind @name and @types
 * through AddParameters. Reads go through GetById or GetList and turn each row into an object with
 * ExtractFromDataReader. The identity flag chosen at construction decides whether the database or
 * the caller supplies ID on single inserts. Two display queries join LocationTemplates_Generics
 * and build GenericForTemplateDisplay items for one template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class LocationGenericDb : IDbUpdaterFull<WcfLocationGeneric>, IDbUpdaterBulk<WcfLocationGeneric>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, single-row Add leaves ID out and reads the generated value back through
        /// OUTPUT INSERTED.ID. When false, the caller's Id is inserted as it is. The bulk Add
        /// writes the Id column either way.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public LocationGenericDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public void Add(WcfLocationGeneric locationGeneric)
        {
            // The same flag switches the ID column, the @id value and the OUTPUT clause. All three
            // must change together, or the column count and the value count no longer match. In
            // SQL Server, OUTPUT has to sit between the column list and VALUES.
            using (var command = DalFactory.GetDbCommand(
            $@"INSERT INTO LocationGenerics
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                Name,
                Types
            )
            {(mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}          
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @name,
                @types
            )", mDbConnection))
            {
                AddParameters(command, locationGeneric);
                // @id is bound only when the SQL text refers to it. In the identity case,
                // ExecuteScalar returns the single OUTPUT value, and that value is written back
                // into the passed object so the caller sees the new Id.
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, locationGeneric.Id));
                    command.ExecuteNonQuery();
                }
                else
                    locationGeneric.Id = (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds an in-memory table whose column names match LocationGenerics and hands it to
        /// BulkInsert. Each item's Id is copied in, and Types is cast to int. An empty list
        /// produces an empty table.
        /// </summary>
        public void Add(List<WcfLocationGeneric> generics)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("ID", typeof(int));
                dataTable.Columns.Add("Name", typeof(string));
                dataTable.Columns.Add("Types", typeof(int));

                for (int i = 0; i < generics.Count; i++)
                    dataTable.Rows.Add(generics[i].Id, generics[i].Name, (int)generics[i].Types);

                DalFactory.BulkInsert(mDbConnection, "LocationGenerics", dataTable);
            }
        }

        /// <summary>
        /// Overwrites Name and Types of the row whose ID equals the object's Id. An Id that matches
        /// no row updates nothing, because the affected-row count is not checked.
        /// </summary>
        public void Update(WcfLocationGeneric locationGeneric)
        {
            using (var command = DalFactory.GetDbCommand(
            @"UPDATE LocationGenerics
            SET
                Name = @name,
                Types = @types
            WHERE LocationGenerics.ID = @targetId", mDbConnection))
            {
                AddParameters(command, locationGeneric);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, locationGeneric.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Renames any other row already holding this name to a placeholder that includes its own
        /// id, so a later write of name to row id does not collide on Name. A null name binds
        /// DBNull, and since Name = NULL matches no row, nothing is renamed.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            using (var command = DalFactory.GetDbCommand("UPDATE LocationGenerics SET Name = ('LOCGEN_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar)) WHERE Name = @name AND ID <> @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? (object)DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns null when no row has this ID; otherwise only the first row is read.
        /// </summary>
        public WcfLocationGeneric GetById(int id)
        {
            using (var command = DalFactory.GetDbCommand("SELECT * FROM LocationGenerics WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                using (var dataReader = command.ExecuteReader())
                {
                    if (dataReader.Read())
                        return ExtractFromDataReader(dataReader);
                    return null;
                }
            }
        }

        /// <summary>
        /// GetById is handed to DbCache as its lookup function.
        /// </summary>
        public DbCache<WcfLocationGeneric> GetCache() => new DbCache<WcfLocationGeneric>(GetById);

        /// <summary>
        /// Returns -1 without querying for null, empty or whitespace names, and also returns -1
        /// when no row matches. If several rows share the name, the first row the reader returns
        /// wins.
        /// </summary>
        public int GetIdByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return -1;

            using (var command = DalFactory.GetDbCommand("SELECT ID FROM LocationGenerics WHERE Name = @name", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name));
                using (var dataReader = command.ExecuteReader())
                    return dataReader.Read() ? Convert.ToInt32(dataReader["ID"]) : -1;
            }
        }

        /// <summary>
        /// Selects the generics linked to parentId through ToolsParentChild. The ORDER BY uses
        /// alias g, which exists only because GetList's FROM clause defines it.
        /// </summary>
        public List<WcfLocationGeneric> GetListForToolsParentChildParentId(int parentId) => GetList(
            $"WHERE ID IN (SELECT LocationGenericsId FROM ToolsParentChild WHERE ParentId = @parentId) ORDER BY g.Name",
            DalFactory.GetDbParameter("@parentId", SqlDbType.Int, parentId));

        /// <summary>
        /// Null returns every row. Deactivated (zero) must match exactly, because a mask test with 0
        /// is true for every row. Any other value matches rows that have all of its bits set; for
        /// example, a filter of 3 matches Types 3 and 7 but not 1.
        /// </summary>
        public List<WcfLocationGeneric> GetListOfAll(LocationGenericTypes? typeFilter = null)
        {
            var typeFilterString = string.Empty;
            // When typeFilter is null, the lifted comparison with Deactivated is false and so is
            // the null check, so the filter string stays empty.
            if (typeFilter == LocationGenericTypes.Deactivated)
                typeFilterString = $"WHERE Types = {(int)LocationGenericTypes.Deactivated}";
            else if (typeFilter != null)
                typeFilterString = $@"WHERE (Types & {(int)typeFilter.Value}) = {(int)typeFilter.Value}";
            return GetList(typeFilterString);
        }

        /// <summary>
        /// Wraps the single parameter in a list for the general overload.
        /// </summary>
        private List<WcfLocationGeneric> GetList(string filterText, DbParameter parameter) => GetList(filterText, new List<DbParameter> { parameter });

        /// <summary>
        /// filterText is appended right after "FROM LocationGenerics g", so it may refer to alias
        /// g. A null parameter list adds no parameters.
        /// </summary>
        private List<WcfLocationGeneric> GetList(string filterText, List<DbParameter> parameters = null)
        {
            using (var command = DalFactory.GetDbCommand($@"SELECT * FROM LocationGenerics g {filterText}", mDbConnection))
            {
                parameters?.ForEach(p => command.Parameters.Add(p));

                var list = new List<WcfLocationGeneric>();
                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                        list.Add(ExtractFromDataReader(dataReader));
                }
                return list;
            }
        }

        /// <summary>
        /// Shared by Add and Update. The Types enum is stored as its int value.
        /// </summary>
        private void AddParameters(DbCommand command, WcfLocationGeneric locationGeneric)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, locationGeneric.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@types", SqlDbType.Int, (int)locationGeneric.Types));
        }

        /// <summary>
        /// Columns are read by name, so the column order of SELECT * does not matter. A NULL Name
        /// becomes an empty string through Convert.ToString, while a NULL ID or Types makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static WcfLocationGeneric ExtractFromDataReader(DbDataReader dr) => new WcfLocationGeneric(
            Convert.ToInt32(dr["ID"]),
            Convert.ToString(dr["Name"]),
            (LocationGenericTypes)Convert.ToInt32(dr["Types"]));

        /// <summary>
        /// The inner join returns only generics linked to this template, and the Types test keeps
        /// only those with the LocationTemplate bit. Each item is marked selected and takes its
        /// work-order flag from the link row. Columns are read by position 0 to 2, which must stay
        /// in step with the SELECT list.
        /// </summary>
        public List<GenericForTemplateDisplay> GetDisplayListForTemplateId(int templateId, Action isChangedCallback)
        {
            using (var command = DalFactory.GetDbCommand($@"
SELECT ID, Name, ltg.WorkOrderEnabled FROM LocationGenerics g
  INNER JOIN LocationTemplates_Generics ltg ON ltg.LocationGenericsId = g.ID
  WHERE ltg.LocationTemplatesID = @templateId AND ((g.Types & {(int)LocationGenericTypes.LocationTemplate}) = {(int)LocationGenericTypes.LocationTemplate})
ORDER BY g.Name", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));

                var list = new List<GenericForTemplateDisplay>();
                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                        list.Add(new GenericForTemplateDisplay(Convert.ToInt32(dataReader[0]), Convert.ToString(dataReader[1]), Convert.ToBoolean(dataReader[2]), true, isChangedCallback));
                }
                return list;
            }
        }

        /// <summary>
        /// The template id sits in the join condition rather than in WHERE, so every
        /// template-capable generic appears, and unlinked ones carry NULL in WorkOrderEnabled.
        /// Moving the condition into WHERE would drop the unlinked rows.
        /// </summary>
        public List<GenericForTemplateDisplay> GetDisplaySelectableListForTemplateId(int templateId, Action isChangedCallback = null)
        {
            using (var command = DalFactory.GetDbCommand($@"
SELECT ID, Name, ltg.WorkOrderEnabled FROM LocationGenerics g
  LEFT JOIN LocationTemplates_Generics ltg ON ltg.LocationGenericsId = g.ID AND ltg.LocationTemplatesId = @templateId
  WHERE (g.Types & {(int)LocationGenericTypes.LocationTemplate}) = {(int)LocationGenericTypes.LocationTemplate}
ORDER BY g.Name", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));

                var list = new List<GenericForTemplateDisplay>();
                using (var dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // A NULL third column means no link row exists. isSelected is then false,
                        // and the && skips Convert.ToBoolean, which would throw on DBNull. For
                        // example, a linked row with WorkOrderEnabled 1 gives (true, true), and an
                        // unlinked row gives (false, false).
                        var isSelected = !Convert.IsDBNull(dataReader[2]);
                        list.Add(new GenericForTemplateDisplay(Convert.ToInt32(dataReader[0]), Convert.ToString(dataReader[1]), isSelected && Convert.ToBoolean(dataReader[2]), isSelected, isChangedCallback));
                    }
                }
                return list;
            }
        }
    }
}
