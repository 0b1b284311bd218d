/*
 * Writes tools to a UTF-8 CSV file with one column for each ToolImportMappableFields value, in
 * enum order, under a header of the enum member names. This uses the same fields that the importer
 * maps. ParentKey holds each tool's ID and ParentReference holds its parent's ID, so re-importing
 * the file can rebuild parent links. Tools directly under topLevelKitId get a blank reference,
 * which ParentGetter resolves to the top-level parent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common;

using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ParentChild;
using System;
using System.ComponentModel;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer
{
    public class ToolExporter
    {
        public static void ExportToCsv(string filePath, List<AbstractToolDisplay> toolDisplays, int? topLevelKitId)
        {
            // Every enum value becomes a column, so a value added without a case in
            // GetColumnString makes every export throw NotImplementedException.
            List<ToolImportMappableFields> columns = ((ToolImportMappableFields[])Enum.GetValues(typeof(ToolImportMappableFields))).ToList();
            TypeConverter issueBehaviorConverter = TypeDescriptor.GetConverter(typeof(IssueBehavior));
            using(var fs = File.Create(filePath))
            using(var sw = new StreamWriter(fs, Encoding.UTF8)) {
                // The header uses the raw enum names, not localized text, so it does not depend on
                // the user's language.
                sw.WriteLine(string.Join(",", columns.Select(ch => ExportToCsvHelper.FormatStringForCsv(ch.ToString()))));
                foreach(var tool in toolDisplays) {
                    sw.WriteLine(string.Join(",", columns.Select(c => ExportToCsvHelper.FormatStringForCsv(GetColumnString(c, tool, issueBehaviorConverter, topLevelKitId)))));
                }
                sw.Close();
            }
        }

        private static string GetColumnString(ToolImportMappableFields field, AbstractToolDisplay toolDisplay, TypeConverter issueBehaviorConverter, int? topLevelKitId)
        {
            switch(field) {
                // The compartment number is written only when the compartment type supports tool
                // inventory; otherwise the cell is empty.
                case ToolImportMappableFields.Compartment:
                    return toolDisplay.CompartmentInfo != null
                        && toolDisplay.CompartmentInfo.Type.SupportsToolInventory()
                        ? toolDisplay.CompartmentInfo.CompartmentNumber.ToString()
                        : string.Empty;
                case ToolImportMappableFields.CustomerID:
                    return toolDisplay.ToolInfo.CustomerID;
                case ToolImportMappableFields.Description:
                    return toolDisplay.MasterTool.Description;
                case ToolImportMappableFields.IssueBehavior:
                    // The text uses the current UI culture, so the same tool can export
                    // differently depending on the user's language.
                    return issueBehaviorConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, toolDisplay.MasterTool.IssueBehavior);
                case ToolImportMappableFields.Location:
                    // Only ChildDisplay items carry a location, and other display types yield null
                    // here.
                    return (toolDisplay as ChildDisplay)?.LocationGeneric?.DisplayName;
                case ToolImportMappableFields.ParentKey:
                    return toolDisplay.ToolInfo.ID.ToString();
                case ToolImportMappableFields.ParentReference:
                    // With topLevelKitId 5, a ParentToolID of 5 or null gives an empty cell, while
                    // 7 gives "7". When topLevelKitId is null, a null ParentToolID is equal to it,
                    // and the cell is also empty.
                    return (topLevelKitId == toolDisplay.ToolInfo.ParentToolID || !toolDisplay.ToolInfo.ParentToolID.HasValue)
                        ? string.Empty : toolDisplay.ToolInfo.ParentToolID.Value.ToString();
                case ToolImportMappableFields.PartNumber:
                    return toolDisplay.MasterTool.PartNumber;
                case ToolImportMappableFields.Quantity:
                    return toolDisplay.ToolInfo.Quantity.ToString();
                case ToolImportMappableFields.SerialNumber:
                    return toolDisplay.ToolInfo.SerialNumber;
                case ToolImportMappableFields.Tag:
                    return toolDisplay.ToolInfo.Tag;
                case ToolImportMappableFields.Units:
                    // Yields null when the tool has no issue unit.
                    return toolDisplay.IssueUnit?.DisplayName;
                case ToolImportMappableFields.UserDefinedField01:
                    return toolDisplay.ToolInfo.User01;
                case ToolImportMappableFields.UserDefinedField02:
                    return toolDisplay.ToolInfo.User02;
                default:
                    throw new NotImplementedException(field.ToString());
            }
        }

    }
}
