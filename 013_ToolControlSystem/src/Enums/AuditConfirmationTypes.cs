using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Audit Confirmation Types are for operations not involving an EmployeeAccessed
    /// Audit Confirmation Types Are Indicators of What Not To Confirm, if any are defined
    /// </summary>
    [Flags]
    [TypeConverter(typeof(AuditConfirmationTypesLocalizedEnumConverter))]
    public enum AuditConfirmationTypes
    {
        /// <summary>
        /// This member must stay, because removing it breaks serialization. Using it is a compile
        /// error because of Obsolete(error: true).
        /// </summary>
        [NotLocalized]
        [Obsolete("do not remove, prevents serialization error", true)]
        None = 0,
        /// <summary>
        /// These are flags that list what should NOT be confirmed. An empty set means everything is
        /// confirmed.
        /// </summary>
        Tool = 0x01,
        Drawer = 0x02,

        [NotLocalized]
        LockerHubGroupedConfirm = 0x04,
        [NotLocalized]
        LockerHubVerifyWhenOpened = 0x08,
        [NotLocalized]
        LockerHubTagConfirmWhenOpened = 0x10,
        /// <summary>
        /// Should be used to build the Options for any combination checkbox list
        /// </summary>
        [NotLocalized]
        ToolboxOptionsMask = 0x03,
    }
}
