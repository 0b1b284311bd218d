/*
 * Reads the part number from each import row, and when that field needs a fallback it lets the
 * user pick the value from a column mapped as a part-number alternate. Restart must run before
 * GetPartNumber, because it sets the column index and mapping and clears any remembered alternate.
 * The alternate handler prompts twice: first for which alternate to use, then whether that choice
 * holds for later rows or only this one.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Importer
{
    internal class PartNumberGetter:AbstractToolImporterGetter
    {
        /// <summary>
        /// Mapping for each source column, indexed by column position; entries may be null.
        /// </summary>
        NameId[] mMappedColumns;
        int mColumnIndex;
        /// <summary>
        /// Set only by the Apply to all choice; while it has a value, later rows read that column
        /// without prompting.
        /// </summary>
        int? mAlternateColumnIndex;

        public PartNumberGetter(IDisplayManagerInfo info): base(info, false)
        {
        }

        public void Restart(NameId[] mappedColumns)
        {
            mMappedColumns = mappedColumns;
            mColumnIndex = FindMappedColumn((int)ToolImportMappableFields.PartNumber, mappedColumns);            
            mAlternateColumnIndex = null;
        }

        public string GetPartNumber(DataRow row)
        {   
            // PartNumberAlternateHandler is passed as the callback for this field and takes the
            // same row.
            return GetRequiredStringField(row, mColumnIndex, FieldTypes.ToolId, ConditionLocations.ToolImporterGUIPartNumber, PartNumberAlternateHandler, null);
        }

        string PartNumberAlternateHandler(DataRow row)
        {
            int selectionId;
            // Local copy, so a Single item choice affects only this row.
            int? selectedColumn = mAlternateColumnIndex;

            if(!selectedColumn.HasValue)
            {
                var alternates = new List<NameId>();
                for(int i=0; i<mMappedColumns.Length; i++)
                {
                    var nameId = mMappedColumns[i];
                    if(nameId != null && ((ToolImportMappableFields)nameId.Id).IsPartNumberAlternate())
                    {
                        string partValue = ImporterHelpers.GetString(row, i);
                        if(!string.IsNullOrWhiteSpace(partValue))
                        {
                            // The option id is the column index, and the label shows the column's
                            // name with this row's value below it.
                            alternates.Add(new NameId(i, GUIStrings.Alternate+": " +mMappedColumns[i].DisplayName+System.Environment.NewLine+partValue));
                        }                    
                    }
                }

                // Null is returned when this row has no non-blank alternate to offer.
                if(alternates.Count == 0)
                {
                    return null;
                }

                selectionId = -1;
                // Each option's action stores its column index in selectionId, which the second
                // prompt uses.
                CreatePromptAndWaitForResult(GUIStrings.PartNumber+": "+EnumStrings.ValidationErrorTypes_FieldCannotBeBlank+System.Environment.NewLine+" - "+GUIStrings.SelectAlternate, alternates.Select(s=>(s.DisplayName, (Action)(()=>{selectionId = s.Id;}))).ToList(), ConditionLocations.ToolImporterGUIPartNumberAlternate);
                CreatePromptAndWaitForResult(GUIStrings.PartNumber+" ("+GUIStrings.Alternate+") = "+mMappedColumns[selectionId].DisplayName,
                                        new List<(string, Action)>{
                                            (GUIStrings.ApplyToAll, delegate(){mAlternateColumnIndex = selectionId; selectedColumn = selectionId;}),
                                            (GUIStrings.SingleItem, delegate(){selectedColumn = selectionId;})
                                        }, ConditionLocations.ToolImporterGUIPartNumberAlternate);
            }

            if(selectedColumn.HasValue)
            {
                return ImporterHelpers.GetString(row, selectedColumn.Value);
            }

            return null;
        }

    }
}
