/*
 * Represents a report column bound to one user-defined field chosen at run time, with its header
 * kind and filter type picked from the field's data type. Only UdfId is a data member. The display
 * name and field record are rebuilt by RestoreDataFromSerialization, which looks the field up by
 * UdfId. GetReportHeader hands that record and name to a ReportHeaderUdf, and IsEquivalentNode
 * tells apart fields that share a header kind.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;

using ToolControlOperations;

using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using Reports;

using Database;
using Database.Getters;
using Database.Update;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class UserDefinedFieldDynamicNode
        : ReportTreeNode
    {
        [NonSerialized]
        private string mDisplayName;
        [NonSerialized]
        private WcfUserDefinedField mUserDefinedFieldInfo;

        public override string DisplayName
        {
            get
            {
                if (!String.IsNullOrEmpty(mDisplayName))
                {
                    return mDisplayName;
                }
                return base.DisplayName;
            }
        }

        [DataMember]
        public int UdfId { get; set; }

        /// <summary>
        /// userDefinedFieldInfo must be non-null, since its DataType is read in the base call. A
        /// data type that GetReportFilterInfo does not map throws there, during construction.
        /// </summary>
        public UserDefinedFieldDynamicNode(
              ReportTreeNode parent
            , WcfUserDefinedField userDefinedFieldInfo
            , bool isSelected)

                : base(
                           parent
                         , header: userDefinedFieldInfo.DataType.GetReportHeaderType()
                         , isSelected: isSelected
                         , widthMultiplier: 1F
                         , filterInfo: GetReportFilterInfo(userDefinedFieldInfo.DataType)
                         , isSortAvailable: true
                         )
        {
            // A field without NameText leaves the name null, so DisplayName falls back to the base
            // name.
            mDisplayName = userDefinedFieldInfo.NameText?.ToString();
            mUserDefinedFieldInfo = userDefinedFieldInfo;
            UdfId = userDefinedFieldInfo.ID;
        }

        private UserDefinedFieldDynamicNode()
        { }

        public override void RestoreDataFromSerialization(WcfReportRequestData request, bool enableUiElements = true)
        {
            using (var connection = DalFactory.GetDbConnection(request.DbConnectionString))
            {
                connection.Open();
                mUserDefinedFieldInfo = new WcfUserDefinedFieldGetter(connection).GetByPrimaryKey(UdfId);
            }
            // A field no longer found by its ID turns the node into an unsupported column,
            // labelled as not found and with no filter, rather than failing the restore.
            if (mUserDefinedFieldInfo is null)
            {
                ColumnHeader = ReportHeadersEnum.UnsupportedColumn;
                mDisplayName = GUIStrings.NotFound;
                FilterInfo = null;
            }
            else
            {
                mDisplayName = mUserDefinedFieldInfo?.NameText?.ToString();
            }
            // Runs after the fields above are set, so the base restore sees the changed header and
            // filter.
            base.RestoreDataFromSerialization(request, enableUiElements);
        }


        public override ReportHeader GetReportHeader(bool supportHotLinks, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            // The dictionary is copied before its entry is overridden, so the caller's shared
            // dictionary is left as it was. With no field record, the shared dictionary is passed
            // unchanged.
            var reportHeader = new ReportHeaderUdf(mUserDefinedFieldInfo, mDisplayName, width: Width);

            // The filter compares the field's own column, not the shared entry of its data type.
            AddFilterInfoToReportHeader(reportHeader, supportHotLinks, mUserDefinedFieldInfo == null ? columnStringsDictionary
                : new Dictionary<ReportHeadersEnum, string>(columnStringsDictionary) { [ColumnHeader] = reportHeader.GetSqlColumnSelectString(columnStringsDictionary) });

            return reportHeader;
        }

        internal static ReportFilterInfo GetReportFilterInfo(
               UserDefinedFieldDataTypes dataType)
        {
            switch (dataType)
            {
                case UserDefinedFieldDataTypes.Text:
                case UserDefinedFieldDataTypes.Boolean:
                    return new ReportStringFilter();

                case UserDefinedFieldDataTypes.Date:
                    return new ReportDateTimeFilter(dateOnly: false, truncateEndDate: false);

                case UserDefinedFieldDataTypes.Decimal:
                    return new ReportFloatFilter();

                case UserDefinedFieldDataTypes.Integer:
                    return new ReportIntFilter();

                default:
                    throw new NotImplementedException(dataType.ToString());
            }
        }

        /// <summary>
        /// Example: two Text fields with IDs 4 and 7 share a header kind but are not equivalent
        /// here. A node of another class yields a null UdfId and so never matches.
        /// </summary>
        public override bool IsEquivalentNode(ReportTreeNode otherNode)
        {
            return 
                (otherNode.ColumnHeader == ColumnHeader) &&
                ((otherNode as UserDefinedFieldDynamicNode)?.UdfId == UdfId);
        }
    }
}
