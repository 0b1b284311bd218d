// Stand-in for the ExcelDataReader.DataSet package (not served here): only AsDataSet(), as 010's
// importers call it.
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        /// <summary>
        /// One table per sheet, named after the sheet. Every row, the header row included, becomes
        /// a data row; the columns are named Column0, Column1, ... and hold the cell values as
        /// read (null for an empty cell).
        /// </summary>
        public static DataSet AsDataSet(this IExcelDataReader self)
        {
            var result = new DataSet();
            do
            {
                var table = new DataTable(self.Name);
                while (self.Read())
                {
                    while (table.Columns.Count < self.FieldCount)
                    {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }
                    var row = table.NewRow();
                    for (int i = 0; i < self.FieldCount; i++)
                    {
                        row[i] = self.GetValue(i) ?? System.DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
                result.Tables.Add(table);
            }
            while (self.NextResult());
            return result;
        }
    }
}
