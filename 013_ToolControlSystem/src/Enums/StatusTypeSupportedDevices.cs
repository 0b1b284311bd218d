/*
 * Bit flags for device kinds and the tools each one holds. Every named member other than None is a
 * distinct power of two from 1 to 2048, so sets are built with | and tested with &.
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
    public enum StatusTypeSupportedDevices : int
    {
        None                            = 0,
        ToolboxTool                     = 1,  
        Toolbox                         = 2,
        RfidLockerTool                  = 4,
        RfidLocker                      = 8,
        ToolCribTool                    = 16,
        ToolCrib                        = 32,
        LockerHub_RotaryTambourTool     = 64,
        LockerHub_RotaryTambour         = 128,
        PortalTool                      = 256,
        Portal                          = 512,
        LockerHubToolDropOff            = 1024,
        KeylessEntry                    = 2048,

        /// <summary>
        /// The OR of all twelve bits, 4095. A smaller set, such as ToolCrib | ToolCribTool, is 48.
        /// </summary>
        All = ToolboxTool | Toolbox | RfidLockerTool | RfidLocker | ToolCribTool | ToolCrib | LockerHub_RotaryTambourTool | LockerHub_RotaryTambour | PortalTool | Portal | LockerHubToolDropOff | KeylessEntry,

    }//enum
}//namespace
