/*
 * Runs the tool import against a fixed file without any dialogs. Getters are built with prompts
 * suppressed, the offered fields are the raw enum member names, and columns are mapped by matching
 * header text. LaunchFileDialog goes straight from loading the file to ExecuteImport. User
 * messages go to the log, and kit template handling runs with prompts off.
 */
using Database;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Common;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;
using System.Data;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Silently imports a pre-specified file without user interaction or prompts
    /// </summary>
    public class ToolImporterSilent : ToolImporter
    {
        /// <summary>
        /// Handed unchanged to LoadDataSetFromFile; it stays null when the constructor is given no
        /// path.
        /// </summary>
        private readonly string mAutoImportFilePath;

        public ToolImporterSilent(
            int deviceLocationId,
            IDisplayManagerInfo info,
            int? topLevelParentId = null,
            WcfToolsParentChild[] topLevelParentExistingChildren = null,
            int? topLevelParentHomeLocationId = null,
            string autoImportFilePath = default
            ) : base(
                deviceLocationId,
                info,
                topLevelParentId,
                topLevelParentExistingChildren,
                topLevelParentHomeLocationId)
        {
            mAutoImportFilePath = autoImportFilePath;
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            // Preload the units table in case we need to use it
            PreLaunchProcessing(suppressPrompts: true);

            // Unlike the base class, every enum member is offered, including both user-defined
            // fields whatever their titles are, and each display name is the member name, such as
            // "PartNumber".
            return Enum.GetValues(typeof(ToolImportMappableFields))
                .Cast<ToolImportMappableFields>()
                .Select(f => new NameId((int)f, f.ToString()));
        }

        /// <summary>
        /// Loads the file and then automatically imports, skipping rest of dialog flow
        /// </summary>
        protected override void LaunchFileDialog()
        {
            // Only the first table is used. Its row 0 holds the headers, so the import starts at
            // row 1.
            System.Data.DataSet dataSet = LoadDataSetFromFile(mAutoImportFilePath);
            NameId[] mappedCols = ExtractMappedColumnsFromDataSet(dataSet);
            ExecuteImport(dataSet.Tables[0], 1, mappedCols);
        }

        /// <summary>
        /// Each column is matched case-insensitively against field display names, so a header
        /// "partnumber" maps to PartNumber. Blank headers (DBNull converts to an empty string) and
        /// unmatched headers leave the column null, meaning unmapped. If several fields match, the
        /// first one wins.
        /// </summary>
        private NameId[] ExtractMappedColumnsFromDataSet(System.Data.DataSet dataSet)
        {
            System.Data.DataTable table = dataSet.Tables[0];
            object[] colHeaders = table.Rows[0].ItemArray;
            NameId[] mappedCols = new NameId[table.Columns.Count];
            for (int i = 0; i < mappedCols.Length; ++i)
            {
                mappedCols[i] = null;
                string colHeader = colHeaders[i].ToString();

                if (!string.IsNullOrWhiteSpace(colHeader))
                {
                    NameId matchingField = Fields.FirstOrDefault(f => String.Equals(f.DisplayName, colHeader, StringComparison.OrdinalIgnoreCase));
                    if (matchingField != null)
                    {
                        mappedCols[i] = matchingField;
                    }
                }
            }

            return mappedCols;
        }

        /// <summary>
        /// Handles adding or updating kit templates of a parent/child tool hierarchy
        /// </summary>
        protected override void HandleKitTemplateUpdates(List<WcfToolChangeUpdate> toolUpdates)
        {
            // Matches the base behavior except that kit template handling may not prompt the user.
            new KitTemplateUpdateHandler(mInfo, toolUpdates, mParentGetter.TopLevelParentUpdate?.Id, suppressUserPrompts: true).Start();
        }

        protected override void ShowGenericUserMessage(string messageText)
        {
            // Do nothing in silent mode, otherwise the dialog that's shown can block the import
            Log.Write($"Suppressing user message (silent mode):\n{messageText}");
        }
    }
}
