using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;

namespace ToolControlReports
{
    /// <summary>
    /// One column of a report run: what is selected, how wide it is, the WHERE condition its filter
    /// adds with the parameters for it, and how its values are turned into text.
    /// </summary>
    public class ReportHeader
    {
        public ReportHeader(ReportHeadersEnum name, string displayName, float width, IReportDataConverter dbDataConverter = null)
        {
            Name = name;
            DisplayName = displayName;
            Width = width;
            DbDataConverter = dbDataConverter ?? new ReportDataConverter(name);
        }

        /// <summary>
        /// A stand-alone column with only a title, for a grid that shows one value.
        /// </summary>
        public ReportHeader(string displayName)
            : this(ReportHeadersEnum.RootObject, displayName, 1f)
        { }

        public ReportHeadersEnum Name { get; }

        public string DisplayName { get; }

        public float Width { get; set; }

        /// <summary>
        /// Set for columns only there to filter: they add their condition but are not selected.
        /// </summary>
        public bool NotForDisplay { get; set; }

        /// <summary>
        /// Set for columns the user did not choose, present only as required hot-link columns.
        /// </summary>
        public bool ReportHideColumn { get; set; }

        /// <summary>
        /// The WHERE condition of the column's filter, or null when the filter is not set.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Readable text of the filter, for subtitles, or null when the filter is not set.
        /// </summary>
        public string FilterByString { get; set; }

        public List<DbParameter> FilterParameters { get; set; } = new List<DbParameter>();

        public IReportDataConverter DbDataConverter { get; }

        public virtual string GetSqlColumnSelectString(Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            return columnStringsDictionary[Name];
        }
    }
}
