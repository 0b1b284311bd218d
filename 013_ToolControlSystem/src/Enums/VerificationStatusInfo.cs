/*
 * Verification state as bit flags stored in a long. Tool_Issued and Tool_Returned need bits 32 and
 * 33, and Employee_Verified_Return_Verification at 0x80000000 would be negative in an int. Every
 * member after None is a single bit, except NeededMask.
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
    public enum VerificationStatusInfo : long
    {
        None                    = 0x0000,
        IssueNeeded             = 0x0001,
        ReturnNeeded            = 0x0002,

        /// <summary>
        /// IssueNeeded | ReturnNeeded, which is 3. For 0x401 (IssueNeeded plus BeingIssued), value
        /// &amp; NeededMask gives 1, which isolates the need bits.
        /// </summary>
        NeededMask              = 0x0003,

        // UPDATED 05 JAN 2017 to be bit values
        PreviouslyDeclinedIssue = 0x0010,
        PreviouslyDeclinedReturn= 0x0020,

        // legacy/landmine: 0x0030 // flag validation will fail for this; don't want to match for IssueDecline nor ReturnDeclined below comparing
        
        IssueDeclined           = 0x0040,
        ReturnDeclined          = 0x0080,
        /// <summary>
        /// From IssueDeclined through AlreadyReturnedVerificationReceived, each Issue member has
        /// its Return partner one bit higher, for example IssueVerified 0x100 and ReturnVerified
        /// 0x200.
        /// </summary>
        IssueVerified           = 0x0100,
        ReturnVerified          = 0x0200,
        BeingIssued             = 0x0400,
        BeingReturned           = 0x0800,
        IssueVerificationNeeded = 0x1000,
        ReturnVerificationNeeded = 0x2000,
        AlreadyIssuedVerificationReceived = 0x4000,
        AlreadyReturnedVerificationReceived = 0x8000,
        NEEDS_ATTENTION = 0x10000,
        NEEDS_CLEARING = 0x20000,
        TOOLID_NEEDS_REVERIFICATION = 0x40000,
        TOOLID_NEEDS_RECLEARING = 0x80000,
        PRE_ISSUED = 0x100000,
        POST_ISSUED = 0x200000,
        PRE_RETURNED = 0x400000,
        POST_RETURNED = 0x800000,
        Employee_Previously_Declined_Issue_Verification = 0x1000000,
        Employee_Previously_Declined_Return_Verification = 0x2000000,
        Employee_Verifying_Issue_Verification = 0x4000000,
        Employee_Verifying_Return_Verification = 0x8000000,
        Employee_Declined_Issue_Verification = 0x10000000,
        Employee_Verified_Issue_Verification = 0x20000000,
        Employee_Declined_Return_Verification = 0x40000000,
        Employee_Verified_Return_Verification = 0x80000000,
        /// <summary>
        /// The first bit past 32 bits, 2^32. Casting the value to int would drop Tool_Issued and
        /// Tool_Returned.
        /// </summary>
        Tool_Issued = 0x100000000,
        Tool_Returned = 0x200000000,
    }//enum
}//namespace
