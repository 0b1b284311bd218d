using System.Collections.Generic;
using Database.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Event log entries for changes to user defined field definitions, and to the values a
    /// master tool or tool holds in them.
    /// </summary>
    public static class UserDefinedFieldChangeLogger
    {
        /// <summary>
        /// A field with no old record is added, a deleted one is logged with its old name, and
        /// otherwise one entry is written per changed name language.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfUserDefinedField update, WcfUserDefinedField old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                if (!update.Delete)
                    logs.Add(UserDefinedFieldLogBuilder.Added(info.LogTime, info.EmployeeId, update.TargetTable, update.NameText?.ToString()));
                return logs;
            }

            if (update.Delete)
            {
                logs.Add(UserDefinedFieldLogBuilder.Deleted(info.LogTime, info.EmployeeId, old.TargetTable, old.NameText?.ToString()));
                return logs;
            }

            if (update.NameText != null && old.NameText != null)
                foreach (var textChanged in CustomTextChangeLogger.LogChanges(update.NameText, old.NameText))
                    logs.Add(UserDefinedFieldLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.TargetTable, textChanged.Language, textChanged.OldText, textChanged.NewText));
            return logs;
        }

        /// <summary>
        /// One entry per field whose value differs; the values are in the order of
        /// userDefinedFieldInfo, and a null old list (a new object) compares every value with null.
        /// </summary>
        public static List<WcfEventLog> LogChanges(object[] values, object[] oldValues, LogInfo info, UserDefinedFieldTargets targetTable,
            int id, int locationId, int parentLocationId, List<WcfUserDefinedField> userDefinedFieldInfo)
        {
            var logs = new List<WcfEventLog>();
            if (values == null || userDefinedFieldInfo == null)
                return logs;

            for (int idx = 0; idx < userDefinedFieldInfo.Count && idx < values.Length; idx++)
            {
                var udf = userDefinedFieldInfo[idx];
                object value = values[idx];
                object oldValue = oldValues != null && idx < oldValues.Length ? oldValues[idx] : null;
                if (UdfExtensions.EqualityCheck(value, oldValue, udf.DataType))
                    continue;

                string title = udf.NameText?.ToString();
                switch (targetTable)
                {
                    case UserDefinedFieldTargets.MasterTool:
                        logs.Add(MasterToolLogBuilder.UserDefinedFieldChanged(info.LogTime, info.EmployeeId, id, title, oldValue?.ToString(), value?.ToString()));
                        break;
                    case UserDefinedFieldTargets.Tool:
                        logs.Add(ToolLogBuilder.UserDefinedFieldChanged(info.LogTime, info.EmployeeId, id, locationId, parentLocationId, title, oldValue?.ToString(), value?.ToString()));
                        break;
                }
            }
            return logs;
        }
    }
}
