using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    /// <summary>
    /// An error of the tool control system, carrying the condition (code, location, details) that
    /// the screens show and the logs record.
    /// </summary>
    [Serializable]
    public class ToolControlException : Exception
    {
        public ConditionInfo Condition { get; set; }

        public ToolControlException()
            : this(new ConditionInfo(ConditionCodes.GENERIC_EXCEPTION, default(ConditionLocations)))
        {
        }

        public ToolControlException(ConditionInfo condition)
            : base(condition?.DevInfo())
        {
            Condition = condition;
        }

        public ToolControlException(ConditionInfo condition, Exception innerException)
            : base(condition?.DevInfo(), innerException)
        {
            Condition = condition;
        }

        /// <summary>
        /// Wraps an unexpected exception; a ToolControlException keeps its own condition.
        /// </summary>
        public ToolControlException(Exception innerException, ConditionInfo condition)
            : this(condition ?? (innerException as ToolControlException)?.Condition
                   ?? new ConditionInfo(ConditionCodes.GENERIC_EXCEPTION, default(ConditionLocations), innerException?.Message), innerException)
        {
        }

        public string LogInfo()
        {
            return Condition?.DevInfo() + (InnerException != null ? Environment.NewLine + InnerException : "");
        }
    }
}
