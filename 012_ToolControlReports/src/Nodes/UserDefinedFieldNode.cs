/*
 * Represents one of the fixed user-defined tool columns, always filtered as text, whose label
 * comes from the field titles stored in the database. The title is read when the node is built and
 * read again in RestoreDataFromSerialization, since the name field is not serialized. The parent
 * variants get the localized Parent word in front of the title.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Runtime.Serialization;

using ToolControlOperations;

using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

using Reports;

using Database;
using Database.Getters;
using Database.Update;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class UserDefinedFieldNode
        : ReportTreeNode
    {
        [NonSerialized]
        private string mDisplayName;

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

        public UserDefinedFieldNode(
              ReportTreeNode parent
            , ReportHeadersEnum columnHeader
            , bool isSelected
            , WcfReportRequestData request)

                : base(
                      parent
                    , header: columnHeader
                    , isSelected: isSelected
                    , widthMultiplier: 1F
                    , filterInfo: new ReportStringFilter())
        {
            // Opens a database connection for every node built, using the request's connection
            // string.
            mDisplayName = GetUserDefinedFieldTitle(columnHeader, request.DbConnectionString);
        }

        /// <summary>
        /// User01New and ParentUser01New read title 0; every other header reads title 1, so
        /// GetUserDefinedFieldTitles must return at least two entries.
        /// </summary>
        private static string GetUserDefinedFieldTitle(
              ReportHeadersEnum columnHeader
            , DbConnectionStringBuilder dbConnectionString)
        {
            // Only the two 01 headers count as first; any other header, not just the 02 pair,
            // reads index 1.
            var isFirstField =
                (columnHeader == ReportHeadersEnum.User01New) ||
                (columnHeader == ReportHeadersEnum.ParentUser01New);
            using (var connection = DalFactory.GetDbConnection(dbConnectionString))
            {
                connection.Open();
                var udfTitles = new ServiceParametersDb(connection).GetUserDefinedFieldTitles();
                var udfTitle =
                    isFirstField ?
                    udfTitles[0] :
                    udfTitles[1];
                // A blank or whitespace title falls back to the header's text from the enum's type
                // converter, and this fallback skips the Parent prefix.
                if (String.IsNullOrWhiteSpace(udfTitle))
                {
                    return TypeDescriptor.GetConverter(typeof(ReportHeadersEnum)).ConvertToString(
                        null,
                        CultureInfo.CurrentUICulture,
                        columnHeader)
                        ;
                }
                if ((columnHeader == ReportHeadersEnum.ParentUser01New) ||
                    (columnHeader == ReportHeadersEnum.ParentUser02New)
                    )
                {
                    // Example: title Calibration at index 1 for ParentUser02New gives
                    // GUIStrings.Parent, a space, then Calibration.
                    return ToolControlSystem.LocalizedText.GUIStrings.Parent + " " + udfTitle;
                }
                return udfTitle;
            }
        }

        private UserDefinedFieldNode()
        { }

        public override void RestoreDataFromSerialization(WcfReportRequestData request, bool enableUiElements = true)
        {
            // Re-read before the base restore using the current titles, so a title renamed since
            // serialization shows its new text.
            mDisplayName = GetUserDefinedFieldTitle(ColumnHeader, request.DbConnectionString);

            base.RestoreDataFromSerialization(request, enableUiElements);
        }
    }
}
