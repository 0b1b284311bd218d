/*
 * Backs the overlay that creates a new scheduled report or edits an existing one. Both public
 * constructors first run the private one, which loads the employee and group pick lists from the
 * database and builds their collection views on the UI thread. Each public constructor then fills
 * the properties, either with defaults or from a ScheduledReportDisplay. AnswerCommand calls
 * Answered. When saving, Answered builds a WcfScheduledReport, validates it against the database,
 * and passes it to the callback. The schedule day is held as one integer: a day number, -1 for the
 * last day of the month, or a weekday bit mask.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Subscriptions.ScheduledReports
{
	public class ScheduleReportVM : AbstractOverlayVM
	{
		/// <summary>
		/// Called only when the user saves and validation passes; it may be null.
		/// </summary>
		private readonly Action<WcfScheduledReport> mCallback;
		private string mScheduledReportName;
		/// <summary>
		/// Values below 1000 are saved as a standard report type and values of 1000 or more as a
		/// custom report id.
		/// </summary>
		private int mReportId;
		private string mScheduledReportDescription;
		/// <summary>
		/// New schedules take the current location, while edited ones keep the location stored with
		/// the report.
		/// </summary>
		private int mReportLocationId;
		private bool mSendToEmployee;
		private bool mSendToGroup;
		private CollectionViewSource mDestEmployeesCollection;
		private CollectionViewSource mDestGroupsCollection;
		private ReportFilterItem mDestEmployee;
		private ReportFilterItem mDestGroup;
		/// <summary>
		/// Filled by the private constructor before either public constructor runs, so the edit
		/// constructor can search it and append a missing entry.
		/// </summary>
		private ObservableCollectionRange<ReportFilterItem> mElpItems = new ObservableCollectionRange<ReportFilterItem>();
		private ObservableCollectionRange<ReportFilterItem> mEgItems = new ObservableCollectionRange<ReportFilterItem>();
		private ReportAttachmentTypes mAttachment;
		private CultureInfo mCultureInfoName;
		private Languages mLanguage;
		private ScheduledReportDateTypes mDateType;
		/// <summary>
		/// Holds the day of the month, or, for a weekday schedule being edited, the weekday bit
		/// mask that SetWeekdays reads back.
		/// </summary>
		private int mMonthDay;
		private TimeSpan mTimeOfDay;
		private TimeZoneInfo mTimeZone;

		public string ScheduledReportName
		{
			get { return mScheduledReportName; }
			set
			{
				if (value != mScheduledReportName)
				{
					mScheduledReportName = value;
					OnPropertyChanged("ScheduledReportName");
				}
			}
		}

		public int ReportId
		{
			get { return mReportId; }
			set
			{
				if (value != mReportId)
				{
					mReportId = value;
					OnPropertyChanged("ReportId");
				}
			}
		}

		public string ScheduledReportDescription
		{
			get { return mScheduledReportDescription; }
			set
			{
				if (value != mScheduledReportDescription)
				{
					mScheduledReportDescription = value;
					OnPropertyChanged("ScheduledReportDescription");
				}
			}
		}

		public bool SendToEmployee
		{
			get { return mSendToEmployee; }
			set
			{
				if (value != mSendToEmployee)
				{
					mSendToEmployee = value;
					OnPropertyChanged("SendToEmployee");
				}
			}
		}

		public bool SendToGroup
		{
			get { return mSendToGroup; }
			set
			{
				if (value != mSendToGroup)
				{
					mSendToGroup = value;
					OnPropertyChanged("SendToGroup");
				}
			}
		}

		public ICollectionView DestEmployeesView { get; private set; }
		public ICollectionView DestGroupsView { get; private set; }

		public ReportFilterItem DestEmployee
		{
			get { return mDestEmployee; }
			set
			{
				if (value != mDestEmployee)
				{
					mDestEmployee = value;
					OnPropertyChanged("DestEmployee");
				}
			}
		}

		public ReportFilterItem DestGroup
		{
			get { return mDestGroup; }
			set
			{
				if (value != mDestGroup)
				{
					mDestGroup = value;
					OnPropertyChanged("DestGroup");
				}
			}
		}

		public ReportAttachmentTypes Attachment
		{
			get { return mAttachment; }
			set
			{
				if (value != mAttachment)
				{
					mAttachment = value;
					OnPropertyChanged("Attachment");
				}
			}
		}

		/// <summary>
		/// Flag i maps to bit i of the weekday code. The array is never replaced, so changing an
		/// element raises no change notification.
		/// </summary>
		public bool[] WeekDays { get; } = new Boolean[7];

		public List<CultureInfo> SystemCultures { get; }

		public CultureInfo CultureInfoName
		{
			get { return mCultureInfoName; }
			set
			{
				if (value != mCultureInfoName)
				{
					mCultureInfoName = value;
					OnPropertyChanged("CultureInfoName");
				}
			}
		}

		public Languages Language
		{
			get { return mLanguage; }
			set
			{
				if (value != mLanguage)
				{
					mLanguage = value;
					OnPropertyChanged("Language");
				}
			}
		}

		public ScheduledReportDateTypes DateType
		{
			get { return mDateType; }
			set
			{
				if (value != mDateType)
				{
					mDateType = value;
					OnPropertyChanged("DateType");
				}
			}
		}

		public int MonthDay
		{
			get { return mMonthDay; }
			set
			{
				if (mMonthDay != value)
				{
					mMonthDay = value;
					OnPropertyChanged("MonthDay");
				}
			}
		}

		/// <summary>
		/// Only whole minutes survive a save, because Answered truncates TotalMinutes to an int.
		/// </summary>
		public TimeSpan TimeOfDay
		{
			get { return mTimeOfDay; }
			set
			{
				if (value.TotalMinutes != mTimeOfDay.TotalMinutes)
				{
					mTimeOfDay = value;
					OnPropertyChanged("TimeOfDay");
				}
			}
		}

		public TimeZoneInfo TimeZone
		{
			get { return mTimeZone; }
			set
			{
				if (mTimeZone != value)
				{
					mTimeZone = value;
					OnPropertyChanged("TimeZone");
				}
			}
		}

		public ReadOnlyCollection<TimeZoneInfo> SystemTimeZones { get; }

		public ScheduleReportVM(IDisplayManagerInfo info, int reportId, string reportName,
			Action<WcfScheduledReport> callback)
			: this(info, callback)
		{
			// Defaults for a new schedule: send to an employee, Xlsx attachment, current culture,
			// day 1, 17:00, local time zone.
			ReportId = reportId;
			mReportLocationId = Info.CurrentLocation.Id;
			ScheduledReportName = GUIStrings.CreatingScheduledReport + reportName;
			SendToEmployee = true;
			Attachment = ReportAttachmentTypes.Xlsx;
			CultureInfoName = CultureInfo.CurrentCulture;
			MonthDay = 1;
			TimeOfDay = new TimeSpan(17, 0, 0);
			TimeZone = TimeZoneInfo.Local;
		}

		public ScheduleReportVM(IDisplayManagerInfo info, ScheduledReportDisplay currentReport,
			Action<WcfScheduledReport> callback)
			: this(info, callback)
		{
			// Uses the standard report id when present, otherwise the custom id, which must then
			// be non-null or Value throws.
			ReportId = (int?) currentReport.OriginalReport.ReportStandardId ??
					   currentReport.OriginalReport.ReportCustomId.Value;
			mReportLocationId = currentReport.OriginalReport.LocationId;
			// Keeps the stored Id so the save targets the existing schedule; new schedules keep
			// -1.
			mScheduledReportId = currentReport.Id;
			ScheduledReportName = GUIStrings.Editing + ": " + currentReport.DisplayName;
			ScheduledReportDescription = currentReport.Description;

			if (!string.IsNullOrEmpty(currentReport.DestEmployee))
			{
				SendToEmployee = true;
				// The recipient is matched by id against the pick list loaded for the current
				// user. If it is absent, an item is built from the stored name and appended so the
				// selection can still show.
				DestEmployee =
					mElpItems.Where(e => e.Id == currentReport.OriginalReport.DestEmployeeId).FirstOrDefault();
				if (DestEmployee == null)
				{
					DestEmployee = new ReportFilterItem(currentReport.OriginalReport.DestEmployeeId.Value,
						currentReport.DestEmployee);
					mElpItems.Add(DestEmployee);
				}
			}

			if (!string.IsNullOrEmpty(currentReport.DestGroup))
			{
				SendToGroup = true;
				DestGroup =
					mEgItems.Where(g => g.Id == currentReport.OriginalReport.DestGroupId).FirstOrDefault();
				if (DestGroup == null)
				{
					DestGroup = new ReportFilterItem(currentReport.OriginalReport.DestGroupId.Value,
						currentReport.DestGroup);
					mEgItems.Add(DestGroup);
				}
			}

			Attachment = currentReport.OriginalReport.AttachmentType;
			CultureInfoName = new CultureInfo(currentReport.OriginalReport.DateTimeFormat);
			Language = currentReport.OriginalReport.Language;

			// DateType comes from DayOfMonth. For a weekday schedule DayOfMonth is null, so
			// MonthDay takes the DayOfWeek mask.
			DateType = GetDateType(currentReport.OriginalReport.DayOfMonth);
			MonthDay = currentReport.OriginalReport.DayOfMonth ?? currentReport.OriginalReport.DayOfWeek.Value;
			// Must run after MonthDay is set because it decodes MonthDay. For example, mask 5
			// (bits 0 and 2) sets WeekDays[0] and WeekDays[2].
			SetWeekdays();

			TimeOfDay = TimeSpan.FromMinutes(currentReport.OriginalReport.TimeOfDayMinutes);
			// Throws TimeZoneNotFoundException if the stored id is not a time zone on this
			// machine.
			TimeZone = TimeZoneInfo.FindSystemTimeZoneById(currentReport.OriginalReport.TimeZoneId);
		}

		/// <summary>
		/// -1 marks a schedule that has not been stored yet.
		/// </summary>
		private int mScheduledReportId = -1;

		private ScheduleReportVM(IDisplayManagerInfo info, Action<WcfScheduledReport> callback)
			: base(info)
		{
			SystemCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(t => t.DisplayName)
				.ToList();
			SystemTimeZones = TimeZoneInfo.GetSystemTimeZones();
			mCallback = callback;
			// The connection is used only to load the two pick lists and is disposed at the end of
			// the block.
			using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				mElpItems.AddRange(
					new EmployeeLocationProfilesDb(conn).GetEmployeesProfilePickerForLocation(
						Info.CurrentLocation.Id, Info.CurrentEmployee.Id)
						.Select(x => new ReportFilterItem(x.ObjectId, x.ObjectName))
						.OrderBy(x => x.DisplayName)
						.ToList(), false);
				// Only group entries marked visible are offered, mapped to items and sorted by
				// name.
				mEgItems.AddRange(
					new EmployeesGroupsDb(conn).GetGroupMembersWithDisplayForEmployee(
						Info.CurrentEmployee.Id, Info.CurrentEmployee.Id)
						.Where(x => x.IsVisible)
						.Select(x => new ReportFilterItem(x.ObjectId, x.ObjectName))
						.OrderBy(x => x.DisplayName)
						.ToList(), false);
			}

			// The command parameter is cast to bool, so a non-bool parameter throws
			// InvalidCastException. The command can always execute.
			AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ReportScheduling,
				HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => Answered((bool) x)
			};
			// CollectionViewSource is a WPF dispatcher object, so the views are built through
			// ThreadHelper on the UI thread.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
				() =>
				{
					mDestEmployeesCollection = new CollectionViewSource {Source = mElpItems};
					DestEmployeesView = mDestEmployeesCollection.View;
					mDestGroupsCollection = new CollectionViewSource {Source = mEgItems};
					DestGroupsView = mDestGroupsCollection.View;
				});
		}

		public ICommand AnswerCommand { get; }

		private void Answered(bool saveReport)
		{
			Common.Log.Write($"User input: {nameof(saveReport)}: {saveReport}");
			WcfScheduledReport scheduledReport = null;
			if (saveReport)
			{
				// ReportId 42 becomes ReportStandardId (ReportTypes)42 with no custom id, while
				// 1500 becomes ReportCustomId 1500. A recipient id is set only when its checkbox
				// is on and an item is selected. 17:30 is stored as 1050 minutes. DateType decides
				// whether DayOfMonth or DayOfWeek receives the code; the other stays null.
				var wcfScheduledReport = new WcfScheduledReport
				{
					LocationId = mReportLocationId,
					Id = mScheduledReportId,
					Description = ScheduledReportDescription,
					ReportStandardId = ReportId < 1000 ? (ReportTypes?) ReportId : null,
					ReportCustomId = ReportId >= 1000 ? (int?) ReportId : null,
					AttachmentType = Attachment,
					DestEmployeeId = SendToEmployee && DestEmployee != null ? (int?) DestEmployee.Id : null,
					DestGroupId = SendToGroup && DestGroup != null ? (int?) DestGroup.Id : null,
					Language = Language,
					DateTimeFormat = CultureInfoName.Name,
					TimeZoneId = TimeZone.Id,
					TimeOfDayMinutes = (int) TimeOfDay.TotalMinutes,
					DayOfMonth = DateType != ScheduledReportDateTypes.WeekDays ? (int?) DisplayToDateCode() : null,
					DayOfWeek = DateType == ScheduledReportDateTypes.WeekDays ? (int?) DisplayToDateCode() : null,
				};
				scheduledReport = wcfScheduledReport;
				List<ValidationError> errors;
				using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
				{
					conn.Open();
					errors = Database.Validators.WcfScheduledReportValidator.Validate(scheduledReport, conn, false);
				}

				// The exception leaves before the callback and OnFinished, so nothing is passed on
				// and the overlay is not finished.
				if (errors.Count > 0)
					throw new ToolControlValidationException(ConditionLocations.ReportScheduling, errors);

				mCallback?.Invoke(scheduledReport);
				OnFinished();
			}
			else
			{
				// Cancelling finishes the overlay without calling the callback.
				OnFinished();
			}
		}

		/// <summary>
		/// Encodes the schedule day into one integer. WeekDays gives a weekday bit mask, DayOfMonth
		/// gives the day number, and LastDayOfMonth gives -1. Any other date type throws.
		/// </summary>
		private int DisplayToDateCode()
		{
			// Switches on the field mDateType, not the DateType property, although both hold the
			// same value.
			switch (mDateType)
			{
				case ScheduledReportDateTypes.WeekDays:
					return WeekDaysToIntCode();
				case ScheduledReportDateTypes.DayOfMonth:
					return mMonthDay;
				case ScheduledReportDateTypes.LastDayOfMonth:
					return -1;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Sets bit i for each true WeekDays[i]. For example, flags 0 and 2 give 1 | 4 = 5, and no
		/// flags give 0.
		/// </summary>
		private int WeekDaysToIntCode()
		{
			var num = 0;
			for (var bitIndex = 0; bitIndex < 7; bitIndex++)
				if (WeekDays[bitIndex])
					num = num | 1 << bitIndex;
			return num;
		}

		/// <summary>
		/// Only sets flags for bits that are on; it never clears a flag that is already true.
		/// </summary>
		private void SetWeekdays()
		{
			for (var i = 0; i < 7; i++)
			{
				if ((MonthDay & 1 << i) != 0)
					WeekDays[i] = true;
			}
		}

		/// <summary>
		/// Inverse of the column choice in Answered: a null DayOfMonth means a weekday schedule, -1
		/// means last day of the month, and any other value is a day number.
		/// </summary>
		private ScheduledReportDateTypes GetDateType(int? dayOfMonth)
		{
			if (dayOfMonth == null)
				return ScheduledReportDateTypes.WeekDays;

			return dayOfMonth == -1 ? ScheduledReportDateTypes.LastDayOfMonth : ScheduledReportDateTypes.DayOfMonth;
		}
	}
}
