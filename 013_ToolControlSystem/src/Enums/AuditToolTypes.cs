using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{

    /// <summary>
    /// AuditToolTypes are for operations that have EmployeeAccessed included in them, not tag specific
    /// Audit Tool Types are Indicators of what is Good to Confirm
    /// </summary>
    [Flags]
    [TypeConverter(typeof(AuditToolTypesLocalizedEnumConverter))]
    public enum AuditToolTypes
    {
        /// <summary>
        /// These are flags that list what should be confirmed. Values can be combined, for example
        /// Issued | Alerted = 0x05.
        /// </summary>
        None = 0x00,
        Issued = 0x01,
        Statused = 0x02,
        Alerted = 0x04,
        Maintenanced = 0x08,
    }
}
