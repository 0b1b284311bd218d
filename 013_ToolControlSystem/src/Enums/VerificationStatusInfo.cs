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
    public enum VerificationStatusInfo
    {
        /// <summary>
        /// The low two bits say what is still needed; the declined and verified states use higher
        /// bits, so both can be set at once.
        /// </summary>
        None                    = 0x0000,
        IssueNeeded             = 0x0001,
        ReturnNeeded            = 0x0002,

        /// <summary>
        /// Mask with this to isolate IssueNeeded and ReturnNeeded, e.g. 0x0101 &amp; NeededMask
        /// gives IssueNeeded.
        /// </summary>
        NeededMask              = 0x0003,

        // UPDATED 05 JAN 2017 to be bit values
        PreviouslyDeclinedIssue = 0x0010,
        PreviouslyDeclinedReturn= 0x0020,

        // legacy/landmine: 0x0030 // flag validation will fail for this; don't want to match for IssueDecline nor ReturnDeclined below comparing
        
        IssueDeclined           = 0x0040,
        ReturnDeclined          = 0x0080,
        IssueVerified           = 0x0100,
        ReturnVerified          = 0x0200,
        BeingIssued             = 0x0400,
        BeingReturned           = 0x0800,
    }//enum
}//namespace
