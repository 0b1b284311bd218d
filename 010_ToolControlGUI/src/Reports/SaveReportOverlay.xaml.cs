/*
 * Carries the report name and description that SaveReportOverlayVM hands to ReportsVM's confirm
 * handlers.
 */
using System.Runtime.CompilerServices;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports 
{
	public class SaveReportData
	{
		public string ReportName { get; set; }
		public string ReportDescription { get; set; }
	}
}
