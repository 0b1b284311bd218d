using System.Collections.Generic;
using Database.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// Header of a user-defined field column; the field may be null when it no longer exists.
    /// </summary>
    public class ReportHeaderUdf : ReportHeader
    {
        public ReportHeaderUdf(WcfUserDefinedField userDefinedField, string displayName, float width)
            : base(userDefinedField?.DataType.GetReportHeaderType() ?? ReportHeadersEnum.UnsupportedColumn, displayName, width)
        {
            UserDefinedField = userDefinedField;
        }

        public WcfUserDefinedField UserDefinedField { get; }

        /// <summary>
        /// A tool field's values are kept in its own column of the Tools table (alias t).
        /// </summary>
        public override string GetSqlColumnSelectString(Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            return "t." + UserDefinedField.GetUserDefinedColumnName();
        }
    }
}
