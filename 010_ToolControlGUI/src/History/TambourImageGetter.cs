/*
 * Defines the two tambour image getters. Both pass serial number, event time, tool ID and stream
 * context unchanged to the shared tambour base, and differ only in the file prefix they return: TB
 * for before and TA for after.
 */
using System;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.History
{
    public class TambourBeforeImageGetter : AbstractTambourImageGetter
    {
        public TambourBeforeImageGetter(string serialNumber, DateTime timeStamp, int toolId, IStreamingInfo streamInfo,
            string filePathOverride = null)
            : base(serialNumber, timeStamp, toolId, streamInfo, filePathOverride)
        {
        }

        protected override string FilePrefix => "TB";
    }

    public class TambourAfterImageGetter : AbstractTambourImageGetter
    {
        public TambourAfterImageGetter(string serialNumber, DateTime timeStamp, int toolId, IStreamingInfo streamInfo,
            string filePathOverride = null)
            : base(serialNumber, timeStamp, toolId, streamInfo, filePathOverride)
        {
        }

        protected override string FilePrefix => "TA";
    }
}
