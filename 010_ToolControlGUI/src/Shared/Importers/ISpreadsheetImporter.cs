/*
 * Spreadsheet importer: Fields lists the target fields. Import takes a DataTable, a starting row,
 * one NameId per mapped column and an Action callback. Two ConditionLocations values place the
 * header commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.Importers
{
    public interface ISpreadsheetImporter
    {
        List<NameId> Fields { get; }
        void Import(DataTable table, int startingRow, NameId[] mappedColumns, Action callback);
        ConditionLocations SelectHeaderRowCommandLocation { get; }
        ConditionLocations HeaderChoiceChangeCommandLocation { get; }
    }
}
