/*
 * One event-log entry sent over WCF: when it happened, which action, and many optional ids for the
 * tool, drawer, locations, parent records, employees, group, session, process and device, plus
 * quantity and data fields. NeedsPocketLookup decides whether a tool event still lacks its drawer
 * or ROI position, and can be forced either way once a tool is set. LogInfo writes ID, EventTime,
 * Action and DataType always and every other field only when it is non-null.
 */
using System; 
using System.Linq; 
using System.Text; 
using System.Runtime.Serialization;
using System.ServiceModel;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using System.Globalization;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEventLog : ILoggable
    {
        #region Data Members

        [DataMember] public Int32 ID { get; set; }
        [DataMember] public DateTime EventTime { get; set; }
        [DataMember] public LogActions Action { get; set; }
        [DataMember] public Int32? ToolId { get; set; }
        [DataMember] public Int32? Drawer { get; set; }
        [DataMember] public Int32? RoiID { get; set; }
        [DataMember] public Int32? LocationSourceID { get; set; }
        [DataMember] public Int32? LocationDestID { get; set; }
        [DataMember] public Int32? LocationGenericID { get; set; }
        [DataMember] public string WorkOrder { get; set; }
        [DataMember] public Int32? ParentAffEmpID { get; set; }
        [DataMember] public Int32? ParentSourceID { get; set; }
        [DataMember] public Int32? ParentDestID { get; set; }
        [DataMember] public Int32? ParentGroupID { get; set; }
        [DataMember] public Int32? EmployeeId { get; set; }
        [DataMember] public Int32? AffectedEmployeeId { get; set; }
        [DataMember] public Int32? GroupID { get; set; }
        [DataMember] public decimal? Quantity { get; set; }
        [DataMember] public EventLogDataTypes DataType { get; set; }
        [DataMember] public Int32? DataIDWas { get; set; }
        [DataMember] public Int32? DataIDIs { get; set; }
        [DataMember] public string Data { get; set; }
        [DataMember] public Int32? SessionID { get; set; }
        [DataMember] public Int32? ProcessID { get; set; }
        [DataMember] public Int32? DeviceID { get; set; }

        #endregion            
        #region Properties

        /// <summary>
        /// Null means no explicit choice, letting the getter fall back to its computed rule.
        /// </summary>
        private bool? mNeedsPocketLookup;
        [ExcludeFromMatchTest]
        public bool NeedsPocketLookup
        {
            get
            {
                if (this.ToolId != null)
                {
                    return mNeedsPocketLookup ?? (this.Drawer == null || this.RoiID == null);
                }

                return false;
            }
            set
            {
                mNeedsPocketLookup = value;
            }
        } 

        #endregion

        /// <summary>
        /// Uses "Name value; " pairs with no equals sign, unlike the other log methods in these
        /// types. WorkOrder and Data are appended as their raw text.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            log.Append($"{nameof(ID)} {ID}; ");
            // Seconds are included here, and the invariant culture keeps month/day order fixed.
            log.Append("EventTime " + EventTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "; ");
            log.Append($"{nameof(Action)} {Action}; ");
            if (ToolId != null)
            {
                log.Append($"{nameof(ToolId)} {ToolId.Value}; ");
            }
            if (Drawer != null)
            {
                log.Append($"{nameof(Drawer)} {Drawer.Value}; ");
            }
            if (RoiID != null)
            {
                log.Append($"{nameof(RoiID)} {RoiID.Value}; ");
            }
            if (LocationSourceID != null)
            {
                log.Append($"{nameof(LocationSourceID)} {LocationSourceID.Value}; ");
            }
            if (LocationDestID != null)
            {
                log.Append($"{nameof(LocationDestID)} {LocationDestID.Value}; ");
            }
            if (LocationGenericID != null)
            {
                log.Append($"{nameof(LocationGenericID)} {LocationGenericID.Value}; ");
            }
            if (WorkOrder != null)
            {
                log.Append($"{nameof(WorkOrder)} " + WorkOrder + "; ");
            }
            if (ParentAffEmpID != null)
            {
                log.Append($"{nameof(ParentAffEmpID)} {ParentAffEmpID.Value}; ");
            }
            if (ParentSourceID != null)
            {
                log.Append($"{nameof(ParentSourceID)} {ParentSourceID.Value}; ");
            }
            if (ParentDestID != null)
            {
                log.Append($"{nameof(ParentDestID)} {ParentDestID.Value}; ");
            }
            if (ParentGroupID != null)
            {
                log.Append($"{nameof(ParentGroupID)} {ParentGroupID.Value}; ");
            }
            if (EmployeeId != null)
            {
                log.Append($"{nameof(EmployeeId)} {EmployeeId.Value}; ");
            }
            if (AffectedEmployeeId != null)
            {
                log.Append($"{nameof(AffectedEmployeeId)} {AffectedEmployeeId.Value}; ");
            }
            if (GroupID != null)
            {
                log.Append($"{nameof(GroupID)} {GroupID.Value}; ");
            }
            if (Quantity != null)
            {
                log.Append($"{nameof(Quantity)} {Quantity.Value}; ");
            }
            // DataType is a non-nullable enum, so it is always written, even when left at its
            // default.
            log.Append($"{nameof(DataType)} {DataType}; ");
            if (DataIDWas != null)
            {
                log.Append($"{nameof(DataIDWas)} {DataIDWas.Value}; ");
            }
            if (DataIDIs != null)
            {
                log.Append($"{nameof(DataIDIs)} {DataIDIs.Value}; ");
            }
            if (Data != null)
            {
                log.Append($"{nameof(Data)} " + Data + "; ");
            }
            if (SessionID != null)
            {
                log.Append($"{nameof(SessionID)} {SessionID.Value}; ");
            }
            if (ProcessID != null)
            {
                log.Append($"{nameof(ProcessID)} {ProcessID.Value}; ");
            }
            if (DeviceID != null)
            {
                log.Append($"{nameof(DeviceID)} {DeviceID.Value}; ");
            }
            return log.ToString();
        }

    }
}
