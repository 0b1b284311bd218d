/*
 * Filters a report column by substring. GetSqlFilterString writes a LIKE clause against one
 * parameter, and GetFilterParameters supplies that parameter with the text wrapped in % wildcards,
 * so both must be given the same base name.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Database;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ReportStringFilter : ReportFilterInfo, INotifyPropertyChanged
    {
        private string mStringFilter;
        [DataMember]
        public string StringFilter
        {
            get
            {
                return mStringFilter;
            }
            set
            {
                if (value != mStringFilter)
                {
                    mStringFilter = value;
                    OnPropertyChanged();
                    OnIsChangedCallback?.Invoke(true);
                }
            }
        }

        public ReportStringFilter()
        { }

        #region Methods
        /// <summary>
        /// Returns null, not an empty string, when there is no text or no column name.
        /// </summary>
        public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            if (string.IsNullOrEmpty(StringFilter) || string.IsNullOrEmpty(sqlColumnName))
                return null;

            // Base name "Tool" gives "Col LIKE @Tool", which the parameter from
            // GetFilterParameters fills.
            return sqlColumnName + " LIKE @" + sqlParamBaseName;
        }

        public override string GetFilterByString(string columnDisplayName)
        {
            if (string.IsNullOrEmpty(StringFilter))
                return null;

            return columnDisplayName + " = " + StringFilter;
        }

        /// <summary>
        /// Builds its parameter even when StringFilter is empty; the value "abc" becomes "%abc%",
        /// which matches any text containing it.
        /// </summary>
        public override List<DbParameter> GetFilterParameters(string sqlParamBaseName)
        {
            return new List<DbParameter>()
                {
                    DalFactory.GetDbParameter("@" + sqlParamBaseName, SqlDbType.NVarChar, "%" + StringFilter + "%")
                };
        }

        /// <summary>
        /// Sets an empty string rather than null; both count as no filter in the methods above.
        /// </summary>
        public override void ClearFilter()
        {
            StringFilter = string.Empty;
        }
        #endregion

        #region INotifyPropertyChanged implementation
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
