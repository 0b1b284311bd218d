using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlGUI
{
    public class SpreadsheetImportTests
    {
        /// <summary>
        /// The importer's reading and mapping, without its WPF dialogs: Read loads a CSV file
        /// and Rows reads the mapped columns of each data row.
        /// </summary>
        private class IdNameImporter : AbstractImporter
        {
            public const int ID_FIELD = 0, NAME_FIELD = 1;

            public IdNameImporter() : base(null) { }

            public DataSet Read(string path) => LoadDataSetFromFile(path);

            public List<(int id, string name)> Rows(DataTable table, int startingRow, NameId[] mappedColumns)
            {
                int idColumn = FindMappedColumn(ID_FIELD, mappedColumns);
                var rows = new List<(int, string)>();
                for (int r = startingRow; r < table.Rows.Count; r++)
                {
                    rows.Add((GetRequiredIntField(table.Rows[r], idColumn, FieldTypes.Id, ImportExecuteLocation),
                              GetOptionalStringField(table.Rows[r], mappedColumns, NAME_FIELD, "(none)")));
                }
                return rows;
            }

            public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ImportSpreadSheet;
            public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ImportSpreadSheet;
            public override ConditionLocations ImportExecuteLocation => ConditionLocations.ImportSpreadSheet;
            public override string DisplayName => "Test";
            protected override int? GetPermissionLocationId() => null;
            protected override List<Permissions> GetImporterSpecificRequiredPermissions() => new List<Permissions>();
            protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields() => new List<NameId>();
            protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns) { }
        }

        [Fact]
        public void MappedColumnsOfACsvFileAreReadAndABlankRequiredFieldStopsTheImport()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllText(path, "Name,Notes,Id\r\nWrench ,x,12\r\n,y,7.0\r\nHammer,z,\r\n");
            try
            {
                var importer = new IdNameImporter();
                DataTable table = importer.Read(path).Tables[0];
                // Column 0 is mapped to the name and column 2 to the id; column 1 is not mapped.
                var mapped = new[] { new NameId(IdNameImporter.NAME_FIELD, "Name"), null, new NameId(IdNameImporter.ID_FIELD, "Id") };

                var error = Assert.Throws<ToolControlValidationException>(() => importer.Rows(table, 1, mapped));
                Assert.Contains(error.ValidationErrors, e => e.Type == ValidationErrorTypes.FieldCannotBeBlank && e.Field == FieldTypes.Id);

                table.Rows.RemoveAt(3);
                var rows = importer.Rows(table, 1, mapped);
                Assert.Equal(new List<(int, string)> { (12, "Wrench"), (7, "(none)") }, rows);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ACsvFileWithAnUppercaseExtensionIsReadAsCsv()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".CSV");
            File.WriteAllText(path, "Name,Notes,Id\r\nWrench,x,12\r\n");
            try
            {
                var importer = new IdNameImporter();
                DataTable table = importer.Read(path).Tables[0];
                var mapped = new[] { new NameId(IdNameImporter.NAME_FIELD, "Name"), null, new NameId(IdNameImporter.ID_FIELD, "Id") };

                Assert.Equal(new List<(int, string)> { (12, "Wrench") }, importer.Rows(table, 1, mapped));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
