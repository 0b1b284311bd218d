/*
 * A single flag, ImageCapture at 1. There is no None member, so an empty set is the unnamed value
 * 0.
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
    public enum VerificationOptions
    {
        ImageCapture = 0x0001,
    }//enum
}//namespace
