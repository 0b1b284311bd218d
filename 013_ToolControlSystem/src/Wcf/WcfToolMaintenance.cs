/*
 * Holds one tool's maintenance state against a master maintenance entry, keyed by ToolId and
 * MasterMaintenanceId, and raises change notifications for its editable fields. MaintenanceNow
 * records a completed maintenance using the master entry's thresholds. It pushes each new value
 * through the property setters, so bound listeners see every change. LogInfo renders the non-null
 * state as text.
 */
using System;
using System.Runtime.Serialization;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf {
	[Serializable, DataContract]
	public class WcfToolMaintenance : NotifyPropertyChangedBase, ILoggable {
		#region Static SQL fields
		[ExcludeFromUpdateTest]
		[DataMember]
		public int ToolId { get; set; }
		[ExcludeFromUpdateTest]
		[DataMember]
		public int MasterMaintenanceId { get; set; }
		/// <summary>
		/// Null when no maintenance date is set. Otherwise it is the whole-day part of the time
		/// since that date, so a date 3 days and 5 hours ago gives 3. It has no DataMember
		/// attribute, so it is not sent with the contract and is always derived from
		/// DateLastMaintenance.
		/// </summary>
		[ExcludeFromUpdateTest]
		public int? DaysSinceLastMaintenance => (DateTime.Now - DateLastMaintenance)?.Days;
		#endregion

		#region Backing Fields
		private DateTime? mDateLastMaintenance;
		private uint? mCycles;
		private uint? mUses;
		private uint? mIssues;
		private DateTime? mDueDate;
		private DateTime? mWarningDate;
		#endregion

		#region SQL Updateable Fields
		[DataMember]
		public DateTime? DateLastMaintenance {
			get => mDateLastMaintenance;
			set {
				// Notifications fire only on an actual change, so assigning the same value is
				// silent. The derived day count is announced as well because it depends on this
				// date.
				if(mDateLastMaintenance != value) {
					mDateLastMaintenance = value;
					OnPropertyChanged();
					OnPropertyChanged(nameof(DaysSinceLastMaintenance));
				}
			}
		}

		[DataMember]
		public uint? Cycles {
			get => mCycles;
			set {
				if(mCycles != value) {
					mCycles = value;
					OnPropertyChanged();
				}
			}
		}
		[DataMember]
		public uint? Uses {
			get => mUses;
			set {
				if(mUses != value) {
					mUses = value;
					OnPropertyChanged();
				}
			}
		}
		[DataMember]
		public uint? Issues {
			get => mIssues;
			set {
				if(mIssues != value) {
					mIssues = value;
					OnPropertyChanged();
				}
			}
		}
		[DataMember]
		public DateTime? DueDate {
			get => mDueDate;
			set {
				if(mDueDate != value) {
					mDueDate = value;
					OnPropertyChanged();
				}
			}
		}
		[DataMember]
		public DateTime? WarningDate {
			get => mWarningDate;
			set {
				if(mWarningDate != value) {
					mWarningDate = value;
					OnPropertyChanged();
				}
			}
		}
		#endregion

		/// <summary>
		/// Compares only the two key ids, not the maintenance values, so two snapshots of the same
		/// record match even when their counts differ. A null argument never matches.
		/// </summary>
		public bool IdMatch(WcfToolMaintenance other) {
			if(other == null) { return false; }
			return (ToolId == other.ToolId
				&& MasterMaintenanceId == other.MasterMaintenanceId
			);
		}

		/// <summary>
		/// This method performs the tool maintenance, given the relevant master maintenance.
		/// </summary>
		/// <param name="masterMaintenance">The master maintenance for the relavent tool to use for parameters.</param>
		/// <remarks>This should only be used for this tool.</remarks>
		public void MaintenanceNow(WcfMasterMaintenance masterMaintenance) {
			// A null count stays null, since adding 1 to a null nullable yields null. The
			// maintenance date is set to midnight of the current day.
			Cycles = Cycles + 1;
			DateLastMaintenance = DateTime.Now.Date;
			// With OverdueDays of 30 and maintenance today, the due date becomes today plus 30
			// days. A null OverdueDays leaves DueDate unchanged, and WarningDate is never touched
			// here. masterMaintenance must be non-null because its members are read directly.
			if(masterMaintenance.OverdueDays != null) {
				DueDate = DateLastMaintenance.Value.AddDays(masterMaintenance.OverdueDays.Value);
			}
			// The counter is reset only when it is tracked in some way. A counter with no
			// thresholds and no current value stays null rather than becoming 0.
			if(masterMaintenance.OverdueIssues != null || masterMaintenance.WarningIssues != null || Issues != null) {
				// Check all issues, just in case the master maintenance was modified.
				Issues = 0;
			}
			if(masterMaintenance.OverdueUses != null || masterMaintenance.WarningUses != null || Uses != null) {
				// Check all uses, just in case the master maintenance was modified.
				Uses = 0;
			}
		}
		
		/// <summary>
		/// Null optional fields are left out entirely and dates use the short date pattern, so each
		/// entry reads "Name = value; ".
		/// </summary>
		public string LogInfo() {
			var builder = new System.Text.StringBuilder();
			builder.Append(String.Format("{0} = {1}; ", nameof(ToolId), ToolId));
			builder.Append(String.Format("{0} = {1}; ", nameof(MasterMaintenanceId), MasterMaintenanceId));
			if(DateLastMaintenance != null) {
				builder.Append(String.Format("{0} = {1:d}; ", nameof(DateLastMaintenance), DateLastMaintenance.Value));
			}
			if(Cycles != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(Cycles), Cycles.Value));
			}
			if(Uses != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(Uses), Uses.Value));
			}
			if(Issues != null) {
				builder.Append(String.Format("{0} = {1}; ", nameof(Issues), Issues.Value));
			}
			if(DueDate != null) {
				builder.Append(String.Format("{0} = {1:d}; ", nameof(DueDate), DueDate.Value));
			}
			if(WarningDate != null) {
				builder.Append(String.Format("{0} = {1:d}; ", nameof(WarningDate), WarningDate.Value));
			}
			return builder.ToString();
		}
	}
}
