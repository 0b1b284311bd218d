/*
 * Builds display text for weekday bitmasks, minutes-after-midnight times and scheduled report
 * settings, using the current culture. InitScheduledReportTimeDisplay combines DayCodeToString and
 * time formatting with the report's time zone name. It also builds a second string from the
 * attachment type, language and date format.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem
{
    public static class DayTimeFormatting
    {
        public static String DayCodeToString(int dayCode)
        {
            // Days are listed starting from the culture's first day of the week, so their order
            // follows the locale.
            DayOfWeek curDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            string[] dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;

            bool[] dayPresenceArray = new bool[7];
            for (int i = 0; i < 7; i++)
            {
                // Bit i stands for DayOfWeek value i, from Sunday in bit 0 to Saturday in bit 6.
                // Higher bits are ignored.
                int mask = (1 << i);
                dayPresenceArray[i] = ((dayCode & mask) != 0);
            }

            StringBuilder builder = new StringBuilder();

            // Example: dayCode 34 sets bits 1 and 5. With Sunday as the first day and English
            // names this gives "Mon Fri ", and each name keeps a trailing space.
            for (int i = 0; i < 7; i++)
            {
                if (dayPresenceArray[(int)curDay])
                {
                    builder.AppendFormat("{0} ", dayNames[(int)curDay]);
                }
                curDay++;
                // After Saturday the walk wraps to Sunday, so all seven days are visited once from
                // any starting day.
                if (curDay > DayOfWeek.Saturday)
                {
                    curDay = DayOfWeek.Sunday;
                }
            }

            return builder.ToString();
        }

        public static String TimeToString(int timeMinutes)
        {
            // TimeSpan normalises the minutes, so 605 gives 10:05. Only Hours and Minutes are
            // used, so 1500 wraps to 01:00. Negative input gives negative Hours, which makes the
            // DateTime constructor throw.
            TimeSpan timeSpan = new TimeSpan(0, timeMinutes, 0);
            DateTime time = new DateTime(1, 1, 1, timeSpan.Hours, timeSpan.Minutes, 0);

            return time.ToShortTimeString();
        }

        public static void InitScheduledReportTimeDisplay(WcfScheduledReport report, out string timePretty, out string formatPretty)
        {
            TimeSpan reportTime = TimeSpan.FromMinutes(report.TimeOfDayMinutes);

            string byWhat;
            // When both are set, DayOfWeek wins over DayOfMonth.
            if (report.DayOfWeek != null)
            {
                byWhat = DayCodeToString((int)report.DayOfWeek);
            }
            else if (report.DayOfMonth != null)
            {
                // A DayOfMonth of -1 means the last day of the month; any other value is shown as
                // a day number.
                if (report.DayOfMonth == -1)
                {
                    byWhat = EnumStrings.ScheduledReportDateTypes_LastDayOfMonth;
                }
                else
                {
                    byWhat = string.Format("{0} {1}", EnumStrings.ScheduledReportDateTypes_DayOfMonth, (int)report.DayOfMonth);
                }
            }
            else
            {
                throw new ArgumentException("Scheduled report has neither a day of week nor a day of month.", nameof(report));
            }

            // FindSystemTimeZoneById throws when the stored id is unknown on this machine. The
            // standard zone name is shown even during daylight saving time.
            timePretty = string.Format("{0} {1} {2}",
                byWhat,
                new DateTime(1, 1, 1, reportTime.Hours, reportTime.Minutes, 0).ToShortTimeString(),
                TimeZoneInfo.FindSystemTimeZoneById(report.TimeZoneId).StandardName
                );

            // The converter registered for Languages turns the report language into text for the
            // current UI culture.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Languages));
            string format = string.Format("{0}, {1} {2}",
                ReportAttachmentLocalizer.GetLocalized(report.AttachmentType),
                converter.ConvertToString(null, CultureInfo.CurrentUICulture, report.Language),
                report.DateTimeFormat
                );
            formatPretty = format;
        }
    }
}
