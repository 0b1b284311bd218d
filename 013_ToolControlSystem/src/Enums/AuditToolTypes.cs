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
        ToolInventoryAudit = 0x1000,
        Tools = 0x80000,
        ToolGroup2 = 0x100000,
        Kits = 0x200000,
        Custom = 0x400000,
        KitTotalize = 0x800000,
        KitNoCount = 0x1000000,
    }
}
