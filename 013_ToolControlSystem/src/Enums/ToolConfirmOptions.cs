/*
 * Bit flags for tool confirmation options. Each named option is its own bit, from 1 to 8.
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
    public enum ToolConfirmOptions
    {
        None = 0x0000,            
        
        LockerHub_ReturnTagScan = 0x0001,
        LockerHub_IssueTagScan = 0x0002,

        /// <summary>
        /// Covers only the two LockerHub bits, giving 3. IssueTagScan and ScanTagOnReturn must be
        /// ORed in separately.
        /// </summary>
        All = 0x0003,
        IssueTagScan = 0x4,
        ScanTagOnReturn = 0x8,
    }//enum
}//namespace
