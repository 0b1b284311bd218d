using System;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    public static class ReportComparatorOptionsExtensions
    {
        /// <summary>
        /// The SQL operator of the comparator, also shown in filter summaries.
        /// </summary>
        public static string CompareString(this ReportComparatorOptions comparator)
        {
            switch (comparator)
            {
                case ReportComparatorOptions.LessThan:
                    return "<";
                case ReportComparatorOptions.LessThanOrEqual:
                    return "<=";
                case ReportComparatorOptions.Equal:
                    return "=";
                case ReportComparatorOptions.GreaterThanOrEqual:
                    return ">=";
                case ReportComparatorOptions.GreaterThan:
                    return ">";
                default:
                    throw new NotImplementedException(comparator.ToString());
            }
        }
    }
}
