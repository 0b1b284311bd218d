using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class ToolStatusesTests
    {
        public static IEnumerable<object[]> AllStatuses() =>
            Enum.GetValues(typeof(ToolStatuses)).Cast<ToolStatuses>().Select(s => new object[] { s });

        // Each classifier throws for a status it does not list, and the tools-in-process report
        // asks IsToolProcessStatus about every member.
        [Theory]
        [MemberData(nameof(AllStatuses))]
        public void EveryStatusIsClassified(ToolStatuses status)
        {
            status.IsKitStatus();
            status.IsToolProcessStatus();
            status.SupportsDeviceDiagnostics();
            status.IsDelayedNotificationType();
            status.IsLockedWithPocket();
        }
    }
}
