/*
 * Builds a one-line stamp from the system identifier or an override, a fixed literal tag and the
 * current UTC time, with seconds optional.
 */
using System.Globalization;
using System;

namespace GuiShared
{
    public static class IDisplayManagerBaseExtensions
    {
        public static string IdAndTimeStamp(this IDisplayManagerBase info, bool includeSeconds = true, string systemIdentifierOverride = null)
        {
            // InvariantCulture keeps the / and : separators fixed regardless of the current
            // culture.
            var date = (includeSeconds) ? DateTime.UtcNow.ToString("M/d/yyyy H:mm:ss", CultureInfo.InvariantCulture) :
                                          DateTime.UtcNow.ToString("M/d/yyyy H:mm", CultureInfo.InvariantCulture);

            return (systemIdentifierOverride ?? info.SystemIdentifier) + "  sw:9.18.1.0403  " + date + " (UTC)";
        }
    }
}
