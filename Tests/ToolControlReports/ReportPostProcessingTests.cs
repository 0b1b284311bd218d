using System.Collections.Generic;
using ToolControlReports;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlReports
{
    public class ReportPostProcessingTests
    {
        [Fact]
        public void ConditionCellsSortByPriorityAndReadBackTheirCondition()
        {
            var headers = new List<ReportHeader> { new ReportHeader(ReportHeadersEnum.ConditionView, "", 1f), new ReportHeader("Name") };
            int issuedAndAlerted = (int)(ConditionViewTypes.IndicatorIssued | ConditionViewTypes.IndicatorAlert);
            var rows = new List<string[]> { new[] { issuedAndAlerted.ToString(), "A" }, new[] { "", "B" } };

            ReportPostProcessing.SpecialColumnsPostProcessing(rows, headers, null, null);

            // The alert outranks the issued mark; an empty cell is no condition.
            Assert.Equal("a" + issuedAndAlerted, rows[0][0]);
            Assert.Equal("z0", rows[1][0]);
            Assert.Equal(ConditionViewTypes.IndicatorIssued | ConditionViewTypes.IndicatorAlert, ReportPostProcessing.ExtractConditionTypeFromSortString(rows[0][0]));
            Assert.Equal(ConditionViewTypes.NoCondition, ReportPostProcessing.ExtractConditionTypeFromSortString(null));
        }
    }
}
