/*
 * Holds one master maintenance rule as a serializable data contract. The rule has overdue and
 * warning thresholds measured in days, maintenance cycles, uses and issues, plus an initial
 * overdue interval. Each nullable threshold setter invokes ChangedCallback only when the stored
 * value actually differs, so a listener hears about edits but not about reassignments of the same
 * value. ConvertToNewToolMaintenance turns the rule into a fresh per-tool maintenance record: it
 * seeds the due and warning dates from today and zeroes the counter of each measure the rule
 * tracks. DisplayDays and DisplayIssues default from whether the matching overdue threshold is
 * set, and LogInfo writes a one-line summary that skips unset thresholds.
 */
using System;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, System.Runtime.Serialization.DataContract]
    public class WcfMasterMaintenance : ILoggable
    {
        #region backing variables
        /// <summary>
        /// A null threshold means "not set" throughout the class: ConvertToNewToolMaintenance
        /// leaves that measure alone and LogInfo omits it.
        /// </summary>
        private int? mOverdueDays, mOverdueMaintCycles, mOverdueUses, mOverdueIssues;
        private int? mWarningDays, mWarningMaintCycles, mWarningUses, mWarningIssues;
        private int? mInitialOverdueDays;
        /// <summary>
        /// Both fields stay null until their property is first read or assigned, and the getter
        /// then fills them in.
        /// </summary>
        private bool? mDisplayDays, mDisplayIssues;
        #endregion backing variables

        #region properties
        /// <summary>
        /// Id, MasterToolId and MaintenanceTypeId are plain auto-properties, so changing them never
        /// invokes ChangedCallback.
        /// </summary>
        [ExcludeFromUpdateTest, System.Runtime.Serialization.DataMember]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int MasterToolId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int MaintenanceTypeId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? OverdueDays
        {
            get { return mOverdueDays; }
            set
            {
                // This is a lifted nullable comparison: null to null counts as equal and fires
                // nothing, while null to 0 counts as a change. The field is updated before the
                // callback runs, so the listener reads the new value; every threshold setter below
                // follows this same pattern.
                if (mOverdueDays != value)
                {
                    mOverdueDays = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? OverdueMaintCycles
        {
            get { return mOverdueMaintCycles; }
            set
            {
                if (mOverdueMaintCycles != value)
                {
                    mOverdueMaintCycles = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? OverdueUses
        {
            get { return mOverdueUses; }
            set
            {
                if (mOverdueUses != value)
                {
                    mOverdueUses = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? OverdueIssues
        {
            get { return mOverdueIssues; }
            set
            {
                if (mOverdueIssues != value)
                {
                    mOverdueIssues = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? WarningDays
        {
            get { return mWarningDays; }
            set
            {
                if (mWarningDays != value)
                {
                    mWarningDays = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? WarningMaintCycles
        {
            get { return mWarningMaintCycles; }
            set
            {
                if (mWarningMaintCycles != value)
                {
                    mWarningMaintCycles = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? WarningUses
        {
            get { return mWarningUses; }
            set
            {
                if (mWarningUses != value)
                {
                    mWarningUses = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        /// <summary>
        /// When no tool id is passed, ToolId is set to -1. MasterMaintenanceId links the new record
        /// back to this rule, and none of the threshold values are copied onto it.
        /// </summary>
        public WcfToolMaintenance ConvertToNewToolMaintenance(int toolId = -1)
        {
            WcfToolMaintenance newToolMaint = new WcfToolMaintenance()
            {
                ToolId = toolId,
                MasterMaintenanceId = this.Id
            };
            // Dates are seeded only when both OverdueDays and InitialOverdueDays are set, and only
            // the presence of OverdueDays matters, not its number. For example, InitialOverdueDays
            // 30 with WarningDays 7 gives a due date 30 days from today and a warning date 23 days
            // from today.
            if (this.OverdueDays.HasValue)
            {
                if (this.InitialOverdueDays.HasValue)
                {
                    // Taking .Date drops the time of day, so the due date falls at local midnight
                    // rather than at the moment of conversion.
                    newToolMaint.DueDate = DateTime.Now.Date.AddDays(this.InitialOverdueDays.Value);
                    if (WarningDays.HasValue)
                    {
                        // The warning date is reached only inside the due-date branch, so
                        // WarningDays has no effect when no due date was set.
                        newToolMaint.WarningDate = newToolMaint.DueDate - System.TimeSpan.FromDays(this.WarningDays.Value);
                    }
                }
            }
            // Each counter starts at zero only for a measure the rule tracks, which is signalled
            // by its overdue threshold having a value.
            if (this.OverdueIssues.HasValue)
            {
                newToolMaint.Issues = 0;
            }
            if (this.OverdueUses.HasValue)
            {
                newToolMaint.Uses = 0;
            }
            if (this.OverdueMaintCycles.HasValue)
            {
                newToolMaint.Cycles = 0;
            }
            return newToolMaint;
        }

        [System.Runtime.Serialization.DataMember]
        public int? WarningIssues
        {
            get { return mWarningIssues; }
            set
            {
                if (mWarningIssues != value)
                {
                    mWarningIssues = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        /// <summary>
        /// Used only by ConvertToNewToolMaintenance, as the day offset from today for the first due
        /// date.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? InitialOverdueDays
        {
            get { return mInitialOverdueDays; }
            set
            {
                if (mInitialOverdueDays != value)
                {
                    mInitialOverdueDays = value;
                    ChangedCallback?.Invoke();
                }
            }
        }

        /// <summary>
        /// This property and the ones below carry no DataMember attribute, so they are not part of
        /// the data contract.
        /// </summary>
        [ExcludeFromMatchTest(), ExcludeFromUpdateTest]
        public WcfCustomText CustomText { get; set; }

        /// <summary>
        /// May be null; the setters invoke it through ?. so an unassigned callback is simply
        /// skipped.
        /// </summary>
        [ExcludeFromMatchTest, ExcludeFromUpdateTest]
        public Action ChangedCallback { get; set; }

        [ExcludeFromMatchTest(), ExcludeFromUpdateTest]
        public bool DisplayDays
        {
            get
            {
                // The default is computed once from OverdueDays and cached, so later changes to
                // OverdueDays do not change it unless DisplayDays is assigned explicitly.
                if (!mDisplayDays.HasValue) mDisplayDays = this.OverdueDays.HasValue;
                return mDisplayDays.Value;
            }
            set { mDisplayDays = value; }
        }

        [ExcludeFromMatchTest, ExcludeFromUpdateTest]
        public bool DisplayIssues
        {
            get
            {
                // The same caching applies here: the first read fixes the value from
                // OverdueIssues.
                if (!mDisplayIssues.HasValue) mDisplayIssues = this.OverdueIssues.HasValue;
                return mDisplayIssues.Value;
            }
            set { mDisplayIssues = value; }
        }
        #endregion properties

        #region ILoggable methods
        /// <summary>
        /// Id and MaintenanceTypeId always appear, and each threshold appears only when set. For
        /// example, Id 4, type 2 and OverdueDays 30 give "Id = 4; MaintenanceTypeId = 2;
        /// OverdueDays = 30; ".
        /// </summary>
        public virtual string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            info.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            info.Append(string.Format("{0} = {1}; ", nameof(MaintenanceTypeId), MaintenanceTypeId));

            if (this.OverdueDays.HasValue)
            {
                info.Append($"{nameof(OverdueDays)} = {OverdueDays.Value}; ");
            }
            if (this.OverdueMaintCycles.HasValue)
            {
                info.Append($"{nameof(OverdueMaintCycles)} = {OverdueMaintCycles.Value}; ");
            }
            if (this.OverdueUses.HasValue)
            {
                info.Append($"{nameof(OverdueUses)} = {OverdueUses.Value}; ");
            }
            if (this.OverdueIssues.HasValue)
            {
                info.Append($"{nameof(OverdueIssues)} = {OverdueIssues.Value}; ");
            }

            if (this.WarningDays.HasValue)
            {
                info.Append($"{nameof(WarningDays)} = {WarningDays.Value}; ");
            }
            if (this.WarningMaintCycles.HasValue)
            {
                info.Append($"{nameof(WarningMaintCycles)} = {WarningMaintCycles.Value}; ");
            }
            if (this.WarningUses.HasValue)
            {
                info.Append($"{nameof(WarningUses)} = {WarningUses.Value}; ");
            }
            if (this.WarningIssues.HasValue)
            {
                info.Append($"{nameof(WarningIssues)} = {WarningIssues.Value}; ");
            }
            if (this.InitialOverdueDays.HasValue)
            {
                info.Append($"{nameof(InitialOverdueDays)} = {InitialOverdueDays.Value}; ");
            }
            return info.ToString();
        }
        #endregion ILoggable methods
    }
}
