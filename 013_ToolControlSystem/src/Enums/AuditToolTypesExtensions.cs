using System;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Extension methods for AuditToolTypes.
    /// </summary>
    public static class AuditToolTypesExtensions
    {
        /// <summary>
        /// Returns whether or not filtering the tools management element is allowed for each audit tool type.
        /// </summary>
        public static bool SupportsFiltering(this AuditToolTypes type) => type switch
        {
            AuditToolTypes.None => false,
            AuditToolTypes.Statused => true,
            AuditToolTypes.Maintenanced => true,
            AuditToolTypes.Issued => false,
            AuditToolTypes.Alerted => false,
            _ => throw new NotImplementedException(type.ToString())
        };
    }
}
