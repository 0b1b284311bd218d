/*
 * Flags for tambour image modes: BeforeSingle and AfterSingle are separate bits, and Disabled is
 * zero.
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
    public enum TambourImageModes
    {
        Disabled = 0,

        // Enabled
        Default = 0x0003,
        /// <summary>
        /// Equals Default, 3, with both bits set. HasFlag(Disabled) is true for any value, because
        /// Disabled is zero.
        /// </summary>
        All = 0x0003,
        BeforeSingle = 0x0001,
        AfterSingle = 0x0002,

    }//enum
}//namespace
