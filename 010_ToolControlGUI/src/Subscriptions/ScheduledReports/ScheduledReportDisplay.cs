/*
 * Wraps a WcfScheduledReport as a list row. The constructor resolves the report, location and
 * recipient names through getters on the given connection, and gets the time and format text from
 * DayTimeFormatting. GetHotLinkOptions builds jump links to the recipients and the location. Every
 * property setter raises a change notification, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using Common;
using Database;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
	public class ScheduledReportDisplay : NotifyPropertyChangedBase, IScreenObject, I_IdObject, IHotLinkListProvider
	{
		private WcfScheduledReport mOriginalReport;
		private int mId;
		private string mDisplayName;
		private string mDescription;
		private string mLocation;
		private string mDestEmployee;
		private string mDestGroup;
		private string mTimePretty;
		private string mFormatPretty;
		private bool mCanDelete;

		/// <summary>
		/// ScheduleReportVM's edit constructor reads its ids, schedule and format settings from
		/// this object.
		/// </summary>
		public WcfScheduledReport OriginalReport
		{
			get { return mOriginalReport; }
			set
			{
				mOriginalReport = value;
				OnPropertyChanged(nameof(OriginalReport));
			}
		}

		/// <summary>
		///     Id of the WcfScheduledReport.
		/// </summary>
		public int Id
		{
			get { return mId; }
			set
			{
				mId = value;
				OnPropertyChanged(nameof(Id));
			}
		}

		public string DisplayName
		{
			get { return mDisplayName; }
			set
			{
				mDisplayName = value;
				OnPropertyChanged(nameof(DisplayName));
			}
		}

		public string Description
		{
			get { return mDescription; }
			set
			{
				mDescription = value;
				OnPropertyChanged(nameof(Description));
			}
		}

		public string Location
		{
			get { return mLocation; }
			set
			{
				mLocation = value;
				OnPropertyChanged(nameof(Location));
			}
		}

		public string DestEmployee
		{
			get { return mDestEmployee; }
			set
			{
				mDestEmployee = value;
				OnPropertyChanged(nameof(DestEmployee));
			}
		}

		public string DestGroup
		{
			get { return mDestGroup; }
			set
			{
				mDestGroup = value;
				OnPropertyChanged(nameof(DestGroup));
			}
		}

		public string TimePretty
		{
			get { return mTimePretty; }
			set
			{
				mTimePretty = value;
				OnPropertyChanged(nameof(TimePretty));
			}
		}

		public string FormatPretty
		{
			get { return mFormatPretty; }
			set
			{
				mFormatPretty = value;
				OnPropertyChanged(nameof(FormatPretty));
			}
		}

		/// <summary>
		/// Not set by the constructor, so it stays false until assigned.
		/// </summary>
		public bool CanDelete
		{
			get { return mCanDelete; }
			set
			{
				mCanDelete = value;
				OnPropertyChanged(nameof(CanDelete));
			}
		}

		public ScheduledReportDisplay(WcfScheduledReport report, DbConnection connection)
		{
			// Fields are assigned directly, so only TimePretty and FormatPretty raise
			// notifications during construction.
			mOriginalReport = report;
			mId = report.Id;
			var converter = TypeDescriptor.GetConverter(typeof(ReportTypes));
			// A standard report is named through the ReportTypes type converter in the current UI
			// culture. Otherwise the custom report id must be set and is looked up by primary key.
			mDisplayName = report.ReportStandardId == null
				? new WcfReportGetter(connection).GetByPrimaryKey(report.ReportCustomId.Value).Name
				: converter.ConvertToString(null, CultureInfo.CurrentUICulture, report.ReportStandardId);
			mDescription = report.Description;
			mLocation = new WcfLocationGetter(connection).GetByPrimaryKey(report.LocationId).Name;
			// Stays null when no employee id is stored; ScheduleReportVM's edit constructor treats
			// an empty name as not sending to an employee.
			mDestEmployee = report.DestEmployeeId == null
				? null
				: new WcfEmployeeGetter(connection).GetByPrimaryKey(report.DestEmployeeId.Value).DisplayName;
			mDestGroup = report.DestGroupId == null
				? null
				: new WcfGroupGetter(connection).GetByPrimaryKey(report.DestGroupId.Value).DisplayName;

			DayTimeFormatting.InitScheduledReportTimeDisplay(report, out string timePretty, out string formatPretty);
			TimePretty = timePretty;
			FormatPretty = formatPretty;
		}

		/// <summary>
		/// Returns links only for a single selection, and an empty list otherwise. The order is
		/// employee, group, then location. Recipient links are added only when their id is set.
		/// </summary>
		public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
		{
			var hlos = new List<HotLinkOption>();
			if (isSingleSelection)
			{
				if (OriginalReport.DestEmployeeId != null)
				{
					hlos.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink,
						HotLinkObjectTypes.Employee, OriginalReport.DestEmployeeId.Value,
						-1));
				}

				if (OriginalReport.DestGroupId != null)
				{
					hlos.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink,
						HotLinkObjectTypes.Group, OriginalReport.DestGroupId.Value,
						-1));
				}

				// The location link is added for every single selection, with the location id
				// passed as both of its ids.
				hlos.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, OriginalReport.LocationId,
					OriginalReport.LocationId));
			}

			return hlos;
		}
	}
}
