using System;
using System.Linq;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.Reports;
using GuiShared;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlGUI
{
    public class EnumMappingTests
    {
        [Fact]
        public void EveryReportTypeIsPlacedForDownloadAndDiagnosticsAndInProcessGoToTheService()
        {
            foreach (ReportTypes type in Enum.GetValues(typeof(ReportTypes)))
            {
                ReportDataDownloadVM.RequestSupportsLocalDbAccess(type, GuiTypes.AdminClient, true);
            }
            Assert.False(ReportDataDownloadVM.RequestSupportsLocalDbAccess(ReportTypes.LocationsDiagnostics, GuiTypes.ToolCrib, true));
            Assert.False(ReportDataDownloadVM.RequestSupportsLocalDbAccess(ReportTypes.ToolsInProcess, GuiTypes.ToolCrib, true));
            Assert.True(ReportDataDownloadVM.RequestSupportsLocalDbAccess(ReportTypes.ToolInventory, GuiTypes.ToolCrib, false));
            Assert.False(ReportDataDownloadVM.RequestSupportsLocalDbAccess(ReportTypes.ToolInventory, GuiTypes.AdminClient, false));
        }

        [Fact]
        public void DeviceDataListHoldsTheToolboxDrawerFilesAndRefusesNonDevices()
        {
            var list = DiagnosticsOverlayVM.GetDeviceDataList(LocationTypes.OpticalToolBox, "S1");
            Assert.Equal(72, list.Count);
            Assert.Equal(14, list.Count(r => r.Type == FileTypes.FoamFile));
            Assert.Single(list, r => r.Type == FileTypes.DeviceParameters);
            Assert.Equal(new[] { FileTypes.LockerHubPreferences, FileTypes.DeviceParameters },
                DiagnosticsOverlayVM.GetDeviceDataList(LocationTypes.LockerHub, "S2").Select(r => r.Type).ToArray());
            Assert.Throws<NotSupportedException>(() => DiagnosticsOverlayVM.GetDeviceDataList(LocationTypes.OrgLocation, "S3"));
        }
    }
}
