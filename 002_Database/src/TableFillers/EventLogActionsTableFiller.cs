/*
 * Rebuilds the EventLogActions table from the LogActions enum. It first deletes every row. It then
 * builds a DataTable with an ActionID column and one text column per Languages value, fills each
 * text column with the enum value's text from the LogActions TypeConverter for that culture, and
 * bulk-inserts the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ToolControlSystem.Enums;

namespace Database.TableFillers
{
    public static class EventLogActionsTableFiller
    {
        public static void FillInEventLogActions(DbConnection dbConnection)
        {
            using (var command = DalFactory.GetDbCommand($"DELETE FROM EventLogActions", dbConnection))
            {
                command.ExecuteNonQuery();
            }

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(LogActions));

            List<string> languages = Enum.GetValues(typeof(Languages)).Cast<Languages>().Select(lang => lang.ToCultureString()).ToList();

            using (DataTable tblEventLogActions = new DataTable())
            {
                List<CultureInfo> cultures = new List<CultureInfo>();
                tblEventLogActions.Columns.Add("ActionID", typeof(int));
                foreach (string lang in languages)
                {
                    // Each language column is named by its upper-cased culture string, and
                    // cultures is filled in the same order as the columns so that index i + 1
                    // matches cultures[i].
                    tblEventLogActions.Columns.Add(lang.ToUpperInvariant(), typeof(string));
                    cultures.Add(new CultureInfo(lang));
                }

                // One id column plus one column per language; for example, three languages give
                // four columns.
                int numCols = cultures.Count + 1;

                foreach (LogActions value in Enum.GetValues(typeof(LogActions)).Cast<LogActions>())
                {
                    var rowData = new object[numCols];

                    rowData[0] = (int)value;
                    for (int i = 0; i < cultures.Count; i++)
                    {
                        string actionText = converter.ConvertToString(null, cultures[i], value);
                        rowData[i + 1] = actionText;
                    }

                    tblEventLogActions.Rows.Add(rowData);
                }

                DalFactory.BulkInsert(dbConnection, "EventLogActions", tblEventLogActions);
            }
        }
    }
}
