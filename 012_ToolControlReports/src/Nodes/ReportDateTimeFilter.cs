/*
 * Holds a date/time report filter that either spans StartDate to EndDate (ReportInterval 0) or
 * reaches back or forward from now by TimeLength (1 and 2). It turns that filter into SQL text,
 * DbParameters and a readable summary. GetTimeData is the shared core: the clause, its parameters
 * and the summary all read their bounds from it, so they stay in step. Property setters raise
 * PropertyChanged and OnIsChangedCallback only when a value really changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ReportDateTimeFilter : ReportFilterInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Not a data member, so a deserialized instance has it false; when true, the default range
        /// ends now and looks back a week, and GetTimeData caps future end times.
        /// </summary>
        private readonly bool mTruncateEndDate;
        /// <summary>
        /// Minutes that TimeLength falls back to when it is given a span whose whole minutes
        /// truncate to zero.
        /// </summary>
        private readonly int MIN_TIME_INTERVAL = 10;

        [DataMember]
        public bool DateOnly { get; private set; }
        private int mReportInterval;
        private DateTime? mStartDate;
        private DateTime? mEndDate;
        /// <summary>
        /// Relative window read only by intervals 1 and 2; it is edited as a whole or through the
        /// Days, Hours and Minutes strings.
        /// </summary>
        private TimeSpan mTimeLength;

        public ReportDateTimeFilter(bool dateOnly, bool truncateEndDate)
        {
            DateOnly = dateOnly;
            mTruncateEndDate = truncateEndDate;
            ReportInterval = 0;
        }

        // used for serialization
        private ReportDateTimeFilter()
        { }

        #region Properties

        [DataMember]
        public int ReportInterval
        {
            get
            {
                return mReportInterval;
            }
            set
            {
                if (value != mReportInterval)
                {
                    mReportInterval = value;

                    // Switching back to the fixed range seeds a one-week window. With truncation
                    // it runs from midnight seven days ago to this moment; otherwise it runs from
                    // today's midnight to midnight seven days on.
                    if (mReportInterval == 0) // set for interval
                    {
                        if (mTruncateEndDate)
                        {
                            EndDate = DateTime.Now;
                            StartDate = EndDate.Value.AddDays(-7).Date;
                        }
                        else
                        {
                            StartDate = DateTime.Now.Date;
                            EndDate = StartDate.Value.AddDays(7).Date;
                        }
                    }
                    OnPropertyChanged();
                    OnIsChangedCallback?.Invoke(true);
                }
            }
        }

        [DataMember]
        public DateTime? StartDate
        {
            get
            {
                return mStartDate;
            }
            set
            {
                if (value != mStartDate)
                {
                    mStartDate = value;
                    OnPropertyChanged();
                    OnIsChangedCallback?.Invoke(true);
                }
            }
        }

        [DataMember]
        public DateTime? EndDate
        {
            get
            {
                return mEndDate;
            }
            set
            {
                if (value != mEndDate)
                {
                    mEndDate = value;
                    OnPropertyChanged();
                    OnIsChangedCallback?.Invoke(true);
                }
            }
        }

        /// <summary>
        /// String views for text boxes, and Hours and Minutes work the same way. The setter ignores
        /// text that does not parse as an int and rebuilds TimeLength from the other parts,
        /// dropping seconds. TimeSpan normalizes overflow, so Hours "25" with 0 days gives 1 day 1
        /// hour.
        /// </summary>
        public string Days
        {
            get
            {
                return mTimeLength.Days.ToString();
            }
            set
            {
                int uintVal;
                if (int.TryParse(value, out uintVal) && uintVal != mTimeLength.Days)
                    TimeLength = new TimeSpan(uintVal, mTimeLength.Hours, mTimeLength.Minutes, 0);
            }
        }

        public string Hours
        {
            get
            {
                return mTimeLength.Hours.ToString();
            }
            set
            {
                int uintVal;
                if (int.TryParse(value, out uintVal) && uintVal != mTimeLength.Hours)
                    TimeLength = new TimeSpan(mTimeLength.Days, uintVal, mTimeLength.Minutes, 0);
            }
        }

        public string Minutes
        {
            get
            {
                return mTimeLength.Minutes.ToString();
            }
            set
            {
                int uintVal;
                if (int.TryParse(value, out uintVal) && uintVal != mTimeLength.Minutes)
                    TimeLength = new TimeSpan(mTimeLength.Days, mTimeLength.Hours, uintVal, 0);
            }
        }

        [DataMember]
        public TimeSpan TimeLength
        {
            get
            {
                return mTimeLength;
            }
            set
            {
                if (value != mTimeLength)
                {
                    // The cast truncates, so both 0 minutes and 45 seconds become
                    // MIN_TIME_INTERVAL minutes, and a relative window is never empty.
                    if ((int)value.TotalMinutes == 0)
                        mTimeLength = new TimeSpan(0, 0, MIN_TIME_INTERVAL, 0);
                    else
                        mTimeLength = value;

                    // An empty name tells listeners that every property changed, so bound Days,
                    // Hours and Minutes refresh along with TimeLength.
                    OnPropertyChanged(string.Empty);
                    OnIsChangedCallback?.Invoke(true);
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds the readable summary for the filter. Without DateOnly, the UTC bounds from
        /// GetTimeData are converted back to local time, and a missing bound shows as the
        /// SqlDateTime limit.
        /// </summary>
        public override string GetFilterByString(string columnDisplayName)
        {
            TimeData dateTime = GetTimeData();

            if (!DateOnly)
            {
                DateTime startDate = dateTime.StartTime.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(dateTime.StartTime.Value, TimeZoneInfo.Local) : SqlDateTime.MinValue.Value;
                DateTime endDate = dateTime.EndTime.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(dateTime.EndTime.Value, TimeZoneInfo.Local) : SqlDateTime.MaxValue.Value;

                // Interval 1 shows only the start and 2 only the end, matching the one-sided SQL
                // clauses.
                if (ReportInterval == 0)
                    return string.Format("{0} {1} = {2}, {3} {4} = {5}",
                        columnDisplayName, GUIStrings.DateStart, startDate, columnDisplayName, GUIStrings.DateEnd, endDate);
                else if (ReportInterval == 1)
                    return string.Format("{0} {1} = {2}", columnDisplayName, GUIStrings.DateStart, startDate);
                else
                    return string.Format("{0} {1} = {2}", columnDisplayName, GUIStrings.DateEnd, endDate);
            }
            else
            {
                // DateOnly bounds were never shifted to UTC, so they print as they are, in short
                // date format.
                if (ReportInterval == 0)
                    return string.Format("{0} {1} = {2:d}, {3} {4} = {5:d}",
                        columnDisplayName, GUIStrings.DateStart, dateTime.StartTime, columnDisplayName, GUIStrings.DateEnd, dateTime.EndTime);
                else if (ReportInterval == 1)
                    return string.Format("{0} {1} = {2:d}", columnDisplayName, GUIStrings.DateStart, dateTime.StartTime);
                else
                    return string.Format("{0} {1} = {2:d}", columnDisplayName, GUIStrings.DateEnd, dateTime.EndTime);
            }
        }

        /// <summary>
        /// Returns an empty string when the bound the interval needs is missing; placeholder names
        /// match those of GetFilterParameters.
        /// </summary>
        public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            TimeData dateTime = GetTimeData();

            if (dateTime == null)
                return string.Empty;
            else if (ReportInterval == 0 && dateTime.StartTime.HasValue && dateTime.EndTime.HasValue)
                return sqlColumnName + " BETWEEN " + GetStartDateParamName(sqlParamBaseName) + " AND " + GetEndDateParamName(sqlParamBaseName);
            else if (ReportInterval == 1 && dateTime.StartTime.HasValue)
                return sqlColumnName + " >= " + GetStartDateParamName(sqlParamBaseName);
            else if (ReportInterval == 2 && dateTime.EndTime.HasValue)
                return sqlColumnName + " <= " + GetEndDateParamName(sqlParamBaseName);
            else
                return string.Empty;
        }

        /// <summary>
        /// Supplies DateTime values for the placeholders that GetSqlFilterString writes, under the
        /// same names. Intervals other than 0 and 1 get the end parameter only.
        /// </summary>
        public override List<DbParameter> GetFilterParameters(string sqlParamBaseName)
        {
            TimeData dateTime = GetTimeData();

            if (dateTime == null)
                return null;
            else if (ReportInterval == 0)
                return new List<DbParameter>()
                    {
                        DalFactory.GetDbParameter(GetStartDateParamName(sqlParamBaseName), SqlDbType.DateTime, dateTime.StartTime),
                        DalFactory.GetDbParameter(GetEndDateParamName(sqlParamBaseName), SqlDbType.DateTime, dateTime.EndTime),
                    };
            else if (ReportInterval == 1)
                return new List<DbParameter>()
                    {
                        DalFactory.GetDbParameter(GetStartDateParamName(sqlParamBaseName), SqlDbType.DateTime, dateTime.StartTime),
                    };
            else
                return new List<DbParameter>()
                    {
                        DalFactory.GetDbParameter(GetEndDateParamName(sqlParamBaseName), SqlDbType.DateTime, dateTime.EndTime),
                    };
        }

        private string GetStartDateParamName(string paramBaseName)
        {
            return "@" + paramBaseName + "StartDate";
        }

        private string GetEndDateParamName(string paramBaseName)
        {
            return "@" + paramBaseName + "EndDate";
        }

        /// <summary>
        /// Computes the effective bounds for the current interval; an interval other than 0, 1 or 2
        /// leaves both null.
        /// </summary>
        private TimeData GetTimeData()
        {
            DateTime? startTime = null;
            DateTime? endTime = null;

            // Missing bounds use the SqlDateTime limits because SqlDbType.DateTime cannot hold
            // DateTime.MinValue or MaxValue. The end moves to the midnight after EndDate's day, so
            // the whole EndDate day is included and no more, whatever time of day EndDate carries.
            if (ReportInterval == 0)
            {
                startTime = StartDate != null ? StartDate : SqlDateTime.MinValue.Value;
                endTime = EndDate != null ? EndDate.Value.Date.AddDays(1) : SqlDateTime.MaxValue.Value;

                // SQL BETWEEN includes its upper bound, so a DateOnly range stops one second
                // earlier: EndDate at 14:30 yields 23:59:59 of that same day rather than the next
                // midnight.
                if (EndDate != null && DateOnly)
                    endTime = endTime.Value.AddSeconds(-1);
            }
            else if (ReportInterval == 1)
            {
                // Relative windows are taken at call time, so a TimeLength of 2 hours gives a
                // start two hours before each call.
                startTime = DateTime.Now.Add(-TimeLength);
                endTime = SqlDateTime.MaxValue.Value;
            }
            else if (ReportInterval == 2)
            {
                startTime = SqlDateTime.MinValue.Value;
                endTime = DateTime.Now.Add(TimeLength);
            }

            // Only full date-times are passed as UTC; DateOnly values stay as local calendar
            // values.
            if (!DateOnly)
            {
                startTime = startTime?.ToUniversalTime();
                endTime = endTime?.ToUniversalTime();

                if (mTruncateEndDate && endTime > DateTime.UtcNow)
                    endTime = DateTime.UtcNow.AddMinutes(10); // to catch up server and pc times discrepancy
            }

            return new TimeData()
            {
                StartTime = startTime,
                EndTime = endTime
            };
        }

        /// <summary>
        /// Resets both bounds to null, which GetTimeData turns into the SqlDateTime limits. The
        /// zero TimeLength is raised by its setter, so it ends at MIN_TIME_INTERVAL minutes.
        /// </summary>
        public override void ClearFilter()
        {
            StartDate = null;
            EndDate = null;
            TimeLength = TimeSpan.FromMinutes(0);
        }

        #endregion Methods

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Marks the backing delegate field non-serialized so subscribers are not written out with
        /// the filter.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    /// <summary>
    /// Plain holder for the pair of bounds that GetTimeData returns; either may be null.
    /// </summary>
    internal class TimeData
    {
        public DateTime? StartTime;
        public DateTime? EndTime;
    }
}
