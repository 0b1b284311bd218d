using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using ToolControlSystem.Enums;

namespace ToolControlReports
{
    /// <summary>
    /// Work done on report rows after they are read and before they are shown.
    /// </summary>
    public static class ReportPostProcessing
    {
        /// <summary>
        /// Rewrites the ConditionView column: each cell becomes the condition's sort code followed
        /// by its ConditionViewTypes number (e.g. "i4"), so the column sorts by condition priority
        /// and the condition can be read back. The condition comes from conditionGetter when one is
        /// given, otherwise from the number the cell holds. The connection is not needed for the
        /// columns handled here.
        /// </summary>
        public static void SpecialColumnsPostProcessing(List<string[]> reportData, List<ReportHeader> headers,
            Func<string[], ConditionViewTypes> conditionGetter, DbConnectionStringBuilder connectionString)
        {
            int conditionIndex = headers.FindIndex(h => h.Name == ReportHeadersEnum.ConditionView);
            if (conditionIndex < 0 || reportData == null)
                return;

            foreach (string[] row in reportData)
            {
                if (conditionIndex >= row.Length)
                    continue;
                ConditionViewTypes condition = ConditionViewTypes.NoCondition;
                if (conditionGetter != null)
                    condition = conditionGetter(row);
                else if (int.TryParse(row[conditionIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out int stored))
                    condition = (ConditionViewTypes)stored;
                row[conditionIndex] = condition.SortCode() + ((int)condition).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reads back the condition written by SpecialColumnsPostProcessing; anything else gives
        /// NoCondition.
        /// </summary>
        public static ConditionViewTypes ExtractConditionTypeFromSortString(string sortString)
        {
            if (sortString != null && sortString.Length > 1
                && int.TryParse(sortString.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int condition))
                return (ConditionViewTypes)condition;
            return ConditionViewTypes.NoCondition;
        }
    }
}
