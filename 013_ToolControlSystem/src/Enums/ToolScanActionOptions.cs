/*
 * Bit flags for tool scan actions. Each option from 0x1 to 0x100 occupies its own bit, so any set
 * of options can be combined.
 */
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
    public enum ToolScanActionOptions
    {
        None = 0x0000,

        LockerHub_ReturnTool = 0x0001,
        LockerHub_TransferTool = 0x0002,
        ToolCrib_TransferTool = 0x0004,
        LockerHub_IssueTool = 0x0008,

        /// <summary>
        /// Covers just the four low bits, 0xF. TakeAllTools and the flags after it are excluded, so
        /// All | TakeAllTools is 0x1F.
        /// </summary>
        All = 0x000F,
        TakeAllTools = 0x10,
        ScanTagOnMenuIssue = 0x20,
        WhenToolIsAtAnotherLocation = 0x40,
        WhenToolIsIssued = 0x80,
        WhenCompartmentIsScanned = 0x100,
    }//enum
}//namespace
