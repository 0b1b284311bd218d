using System;
using System.Globalization;
using ToolControlSystem.Enums;

namespace ToolControlReports
{
    /// <summary>
    /// Default cell text: times are stored in UTC and shown in the report's time zone, date-only
    /// columns show the date alone, anything else is written in the current culture.
    /// </summary>
    public class ReportDataConverter : IReportDataConverter
    {
        private readonly ReportHeadersEnum mHeader;

        public ReportDataConverter(ReportHeadersEnum header)
        {
            mHeader = header;
        }

        public virtual string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            // SQLite gives a time selected from a parameter (the live event-log update) back as
            // its text, e.g. "2026-12-13 18:06:48.763589Z": it is read as the UTC time it is.
            if (data is string text && mHeader.GetColumnDataType() == typeof(DateTime) &&
                DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime utcTime))
            {
                data = utcTime;
            }
            if (data is DateTime dateTime)
            {
                if (mHeader.DisplayDateOnly())
                {
                    return dateTime.ToString("d", CultureInfo.CurrentCulture);
                }
                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc), timeZone).ToString(CultureInfo.CurrentCulture);
            }
            return Convert.ToString(data, CultureInfo.CurrentCulture);
        }
    }
}
