using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports
{
    /// <summary>
    /// Texts shown with a report and written at the top of its exports: where and when it ran,
    /// for whom, and what it is filtered by.
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// The subtitle lines (field, value) of an export.
        /// </summary>
        public static List<(string field, string value)> ExportSubTitlesGetter(AbstractReport report, WcfLocation location,
            WcfEmployee employee = null, IEnumerable<string> filterDisplays = null)
        {
            var subTitles = new List<(string field, string value)>
            {
                (GUIStrings.Location, location?.DisplayName),
                (GUIStrings.RunTime, RunTimeGetter(TimeZoneInfo.Local))
            };
            if (employee != null)
                subTitles.Add((GUIStrings.Employee, employee.DisplayName));
            string filteredBy = FilteredByGetter(null, report?.RootNode, filterDisplays);
            if (!String.IsNullOrEmpty(filteredBy))
                subTitles.Add((GUIStrings.FilterBy, filteredBy));
            return subTitles;
        }

        /// <summary>
        /// The report title with the time, without characters a file name cannot hold.
        /// </summary>
        public static string ExportDefaultFilenameGetter(string title)
        {
            string name = $"{title}_{DateTime.Now:yyyy-MM-dd_HHmm}";
            return new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The present time in the given time zone, with the zone's name.
        /// </summary>
        public static string RunTimeGetter(TimeZoneInfo timeZone)
        {
            DateTime now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
            return $"{now:g} ({(timeZone.IsDaylightSavingTime(now) ? timeZone.DaylightName : timeZone.StandardName)})";
        }

        public static string RunTimeFormattedGetter(string runTime)
        {
            return $"{GUIStrings.RunTime}: {runTime}";
        }

        /// <summary>
        /// The location, the filters selected in the report's nodes and the other filters given,
        /// comma separated.
        /// </summary>
        public static string FilteredByGetter(WcfLocation location, ReportTreeNode rootNode, IEnumerable<string> otherFilters)
        {
            var parts = new List<string>();
            if (location != null)
                parts.Add(location.DisplayName);
            parts.AddRange(SelectedFilters(rootNode));
            if (otherFilters != null)
                parts.AddRange(otherFilters);
            return string.Join(", ", parts.Where(p => !String.IsNullOrWhiteSpace(p)));
        }

        /// <summary>
        /// As FilteredByGetter, with a label when asked.
        /// </summary>
        public static string FilteredByFormattedGetter(ReportTreeNode rootNode, IEnumerable<string> otherFilters, bool withLabel)
        {
            string filteredBy = FilteredByGetter(null, rootNode, otherFilters);
            return withLabel ? $"{GUIStrings.FilterBy}: {filteredBy}" : filteredBy;
        }

        private static IEnumerable<string> SelectedFilters(ReportTreeNode node)
        {
            if (node == null)
                yield break;
            if (node.FilteredByString != null)
                yield return node.FilteredByString;
            foreach (var child in node.Children)
            {
                foreach (var filter in SelectedFilters(child))
                    yield return filter;
            }
        }
    }
}
