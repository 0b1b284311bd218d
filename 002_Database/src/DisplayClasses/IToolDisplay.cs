using System;
using System.Collections.ObjectModel;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
    /// <summary>
    /// A row of a tool list: its two display lines, its condition and who it is assigned to.
    /// </summary>
    public interface IToolDisplay
    {
        string PrimaryGridData { get; }
        string ToolDescriptionString { get; }
        ConditionViewTypes ConditionViewCondition { get; }
        string ConditionSort { get; }
        bool IsPersonalTool { get; }
        int? AssignedEmployeeId { get; }
    }

    /// <summary>
    /// A tool list row with its statuses.
    /// </summary>
    public interface IToolDisplay<T> : IToolDisplay
    {
        ReadOnlyObservableCollection<T> ToolStatusesCollection { get; }
    }

    public static class ToolDisplayExtensions
    {
        /// <summary>
        /// True when no text is given or either display line contains it, ignoring case.
        /// </summary>
        public static bool ContainsText(this IToolDisplay item, string text)
        {
            if (string.IsNullOrEmpty(text))
                return true;
            return (item.PrimaryGridData?.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) ?? -1) >= 0
                || (item.ToolDescriptionString?.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) ?? -1) >= 0;
        }
    }
}
