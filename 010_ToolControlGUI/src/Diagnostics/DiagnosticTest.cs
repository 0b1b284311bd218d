/*
 * Runs a named hardware test delegate on the thread pool, bracketing it with the base class's
 * Start and Finish so the outcome is always reported as a ConditionInfo. A thrown exception is
 * logged and turned into an Error condition. ServiceLogGetter asks the service for log files
 * between two times through the base stream getter.
 */
using GuiShared.Diagnostics;

using System;
using System.Threading.Tasks;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

using Common;

using ToolControlGUI.ServiceInterface;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// Represents a hardware test.
    /// </summary>
    public class DiagnosticTest : AbstractDiagnosticTest
    {
        public DiagnosticTest(
            string testName,
            Func<ConditionInfo> test)
            : base(testName)
        {
            Test = test;
        }

        public async Task RunTest()
        {
            Start();

            ConditionInfo ci;
            try
            {
                // Task.Run keeps the synchronous test off the calling thread, and any exception it
                // throws is rethrown at this await.
                ci = await Task.Run(() => Test());
            }
            catch (Exception e)
            {
                Log.Write(e);

                ci = new ConditionInfo(
                    ConditionCodes.Error,
                    ConditionLocations.ToolControlGUI);
            }

            // Finish is called on both paths, so a failed test still completes with an Error
            // result.
            Finish(ci);
        }

        public Func<ConditionInfo> Test { get; }
    }

    public class ServiceLogGetter : ServiceStreamGetter
    {
        /// <summary>
        /// The request is fixed to the Log file type, with only the time range supplied by the
        /// caller.
        /// </summary>
        public ServiceLogGetter(
            IStreamingInfo streamInfo,
            DateTime startDate,
            DateTime endDate)
            : base(
                  streamInfo,
                  new WcfFileTransferRequest
                  {
                      Type = FileTypes.Log,
                      StartTime = startDate,
                      EndTime = endDate
                  })
        {
        }
    }
}
