using System;
using System.Globalization;

namespace ToolControlReports
{
    /// <summary>
    /// Shows bytes or a whole number as upper-case hexadecimal.
    /// </summary>
    public class HexStringReportDataConverter : IReportDataConverter
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            if (data is byte[] bytes)
            {
                return BitConverter.ToString(bytes).Replace("-", string.Empty);
            }
            return Convert.ToInt64(data, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture);
        }
    }
}
