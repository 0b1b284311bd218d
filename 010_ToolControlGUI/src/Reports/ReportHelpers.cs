/*
 * Builds commands that open reports. The permission check for the current employee, the location
 * and the report type runs once, when the command is created. Each execution builds the report and
 * shows it in an overlay.
 */
using Database.Update;
using GuiShared;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlReports;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports
{
    internal static class ReportHelpers
    {
        public static ICommand CreateReportCommand(IDisplayManagerInfo info, LocationTreeDb locTreeDb, ReportTypes reportType, ConditionLocations location, Func<AbstractReport> reportGetter, int? locationIdOverride = null)
        {
            // The permission result is captured here, so the command's enabled state keeps the
            // value from creation time even if the employee or location changes afterwards.
            var canExecute = CanRunReport(info, locTreeDb, reportType, locationIdOverride);

            return new AdvancedCommand(info.ErrorHandlerFactory, location, HandlerType.DisplayOverlay_UI, true)
            {
                CanExecuteDelegate = x => canExecute,
                ExecuteDelegate = x =>
                {
                    // reportGetter is called on every execution, so each launch shows whatever
                    // report it returns at that moment.
                    LaunchReport(info, reportGetter());
                }
            };
        }

        public static bool CanRunReport(IDisplayManagerInfo info, LocationTreeDb locTreeDb, ReportTypes reportType, int? locationIdOverride = null)
        {
            // A given locationIdOverride replaces the current location's id in the permission
            // check.
            return locTreeDb.PermissionCheck(info.CurrentEmployee.Id, locationIdOverride ?? info.CurrentLocation.Id, reportType.GetRequiredPermission());
        }

        public static void LaunchReport(IDisplayManagerInfo info, AbstractReport currentReport)
        {
            var reportDisplay = new GenericReportDisplayVM(info, currentReport);
            var reportOverlay = new StandardOverlayVM(info, currentReport.Name, reportDisplay);
            reportOverlay.Launch();
        }
    }
}
