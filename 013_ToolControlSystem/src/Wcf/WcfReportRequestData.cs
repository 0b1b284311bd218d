/*
 * Bundles what a report request needs: report type and ID, a database connection string builder,
 * culture and time zone strings, the current location, report definition XML and a hot-link
 * switch. The constructor fills every member from its arguments except the two-letter language,
 * which it reads from the UI culture of the thread that builds the object. LogInfo gives a
 * one-line summary and adds the XML only in verbose mode.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfReportRequestData
    {
        /// <summary>
        /// supportHotLinks defaults to false when the caller omits it.
        /// </summary>
        public WcfReportRequestData(ReportTypes reportType, DbConnectionStringBuilder dbConnectionString,
            string culture, string timeZoneString, int currentLocationId, string reportXmlString, long reportId, bool supportHotLinks = false)
        {
            ReportType = reportType;
            DbConnectionString = dbConnectionString;
            Culture = culture;
            TimeZoneString = timeZoneString;
            CurrentLocationId = currentLocationId;
            ReportXmlString = reportXmlString;
            ReportId = reportId;
            // This comes from the UI culture at construction, not from the culture argument, so
            // the two can differ: a German UI gives "de" even when culture is "en-US".
            TwoLetterLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            SupportHotLinks = supportHotLinks;
        }

        /// <summary>
        /// Without DataMember, data contract serialization skips this property.
        /// </summary>
        public DbConnectionStringBuilder DbConnectionString { get; set; }

        [DataMember]
        public ReportTypes ReportType { get; set; }

        /// <summary>
        /// TwoLetterISOLanguageName from CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        /// </summary>
        [DataMember]
        public string TwoLetterLanguage { get; set; }

        [DataMember]
        public string Culture { get; set; }

        [DataMember]
        public string TimeZoneString { get; set; }

        [DataMember]
        public int CurrentLocationId { get; set; }

        [DataMember]
        public string ReportXmlString { get; set; }

        [DataMember]
        public long ReportId { get; set; }

        [DataMember]
        public bool SupportHotLinks { get; set; }

        /// <summary>
        /// The connection string builder is never written here, and verboseMode defaults to false
        /// so the possibly long report XML stays out of the log.
        /// </summary>
        public string LogInfo(bool verboseMode = false)
        {
            var logInfo = new StringBuilder();
            logInfo.Append($"{nameof(ReportId)} = {ReportId}; ");
            logInfo.Append($"{nameof(ReportType)} = {ReportType}; ");
            logInfo.Append($"{nameof(CurrentLocationId)} = {CurrentLocationId}; ");
            logInfo.Append($"{nameof(TwoLetterLanguage)} = {TwoLetterLanguage}; ");
            logInfo.Append($"{nameof(Culture)} = {Culture}; ");
            logInfo.Append($"{nameof(TimeZoneString)} = {TimeZoneString}; ");
            logInfo.Append($"{nameof(SupportHotLinks)} = {SupportHotLinks}; ");
            if (verboseMode)
            {
                // The XML starts on a new line after the summary fields.
                logInfo.Append($"\n{nameof(ReportXmlString)} = {ReportXmlString}; ");
            }

            return logInfo.ToString();
        }
    }
}
