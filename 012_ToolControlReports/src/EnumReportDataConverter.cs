using System;
using System.ComponentModel;
using System.Globalization;

namespace ToolControlReports
{
    /// <summary>
    /// Shows a stored enum number as the enum's localized name (through its type converter).
    /// </summary>
    public abstract class EnumReportDataConverter<TEnum> : IReportDataConverter where TEnum : struct
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            var value = Enum.ToObject(typeof(TEnum), Convert.ToInt32(data, CultureInfo.InvariantCulture));
            return TypeDescriptor.GetConverter(typeof(TEnum)).ConvertToString(null, CultureInfo.CurrentUICulture, value);
        }
    }
}
