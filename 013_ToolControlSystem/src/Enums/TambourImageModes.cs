using System;

namespace ToolControlSystem.Enums
{
    //***************************************************************************
    /// <summary>
    /// Flags versions
    /// </summary>
    /// <see cref="http://msdn.microsoft.com/en-us/library/system.flagsattribute.aspx"/>
    //***************************************************************************
    [Flags]
    public enum TambourImageModes
    {
        /// <summary>
        /// Zero is the value for no imaging; test with HasFlag only on the non-zero bits, since any
        /// value has flag 0.
        /// </summary>
        Disabled = 0,

        // Enabled
        Default = 0x0003,
        All = 0x0003,
        BeforeSingle = 0x0001,
        AfterSingle = 0x0002,

        Off = 0x4,
        IssuePreNoToolImageMove = 0x8,
        IssuePostNoToolImageMove = 0x10,
        IssueDoorAssumedSecured = 0x20,
        BeforeOpen = 0x40,
        AfterClose = 0x80,
        Return = 0x100,
        ColorOnly = 0x200,
    }//enum
}//namespace
