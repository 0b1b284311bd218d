/*
 * Holds an optional float bound and a comparator for one report column, and turns them into a
 * readable label, a parameterised SQL condition and its matching parameter. Both properties raise
 * PropertyChanged and call the base class's OnIsChangedCallback when the effective filter changes.
 * GetSqlFilterString and GetFilterParameters must be given the same base name, because both build
 * their name as "@" plus that name.
 */
using Database;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlReports.Nodes
{
	[DataContract]
	public class ReportFloatFilter : ReportFilterInfo, INotifyPropertyChanged
	{
		#region INotifyPropertyChanged

		/// <summary>
		/// The field target keeps attached handlers out of serialization, so only the data members
		/// travel with the filter.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Members
		private int mReportComparator;
		private float? mFilterValue = null;
		#endregion

		#region Public Properties
		[DataMember]
		public int ReportComparator
		{
			get => mReportComparator;
			set
			{
				if (value != mReportComparator)
				{
					mReportComparator = value;
					OnPropertyChanged();
					// Without a value the filter has no effect, so switching the comparator alone
					// does not report a change.
					if (FilterValue.HasValue)
					{
						OnIsChangedCallback?.Invoke(true);
					}
				}
			}

		} 
		[DataMember]
		public float? FilterValue
		{
			get => mFilterValue;
			set
			{
				// setter only invoked when value is different
				if (value != mFilterValue)
				{
					mFilterValue = value;
					OnPropertyChanged();
					OnIsChangedCallback?.Invoke(true);
				}
			}
		}
		#endregion

		#region Constructor
		public ReportFloatFilter() { }
		#endregion

		#region Public Functions
		public override string GetFilterByString(string columnDisplayName)
		{
			// A null value means the column is not filtered, so no label is produced.
			if (FilterValue is null)
			{
				return null;
			}

			else
			{
				return string.Format("{0} {1} {2}", columnDisplayName, ((ReportComparatorOptions)ReportComparator).CompareString(), FilterValue);
			}
		}
		public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
		{
			// sqlColumnName = ID <= @ID
			return sqlColumnName + " " + ((ReportComparatorOptions)ReportComparator).CompareString() + " @" + sqlParamBaseName;
		}
		public override List<DbParameter> GetFilterParameters(string sqlParamBaseName)
		{
			// For base name p0 the parameter is @p0, the same placeholder GetSqlFilterString
			// writes.
			return new List<DbParameter>() { DalFactory.GetDbParameter("@" + sqlParamBaseName, SqlDbType.Float, FilterValue) };
		}
		public override void ClearFilter()
		{
			// Going through the setter fires the notifications, but only when a value was set
			// before.
			FilterValue = null;
		}
		#endregion
	}
}
