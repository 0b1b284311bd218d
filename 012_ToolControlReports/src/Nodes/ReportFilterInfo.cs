using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Base of the column filters. A filter turns its value into a WHERE condition, its parameters
    /// and a readable summary; a null condition or summary means the filter is not set.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ReportStringFilter))]
    [KnownType(typeof(ReportIntFilter))]
    [KnownType(typeof(ReportFloatFilter))]
    [KnownType(typeof(ReportDateTimeFilter))]
    [KnownType(typeof(ReportListFilter))]
    public abstract class ReportFilterInfo
    {
        /// <summary>
        /// Told whether the filter now holds a value; the owning node sets it. Not serialized.
        /// </summary>
        [IgnoreDataMember]
        public Action<bool> OnIsChangedCallback { get; set; }

        protected ReportFilterInfo()
        { }

        public abstract string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary);

        public abstract string GetFilterByString(string columnDisplayName);

        public abstract List<DbParameter> GetFilterParameters(string sqlParamBaseName);

        public abstract void ClearFilter();
    }
}
