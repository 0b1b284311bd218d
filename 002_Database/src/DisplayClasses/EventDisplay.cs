using System;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
    /// <summary>
    /// One event log entry as shown in the event history, with the names of the tool, locations,
    /// employees and group it refers to.
    /// </summary>
    [Serializable]
    public class EventDisplay
    {
        public EventDisplay(
            int iD,
            DateTime logTime,
            LogActions action,
            string actionString,
            int? drawer,
            int? RoiID,
            int? toolID,
            string partNo,
            string partName,
            int? locSourceID,
            string locSourceName,
            int? locDestID,
            string locDestName,
            int? locGenericID,
            string locGenericName,
            string workOrder,
            int? employeeID,
            string employeeName,
            int? affectedEmployeeID,
            string affectedEmployeeName,
            int? groupID,
            string groupName,
            decimal? quantity,
            int dataType,
            int? dataIDWas,
            int? dataIDIs,
            string data,
            int? parentAffEmpId,
            string parentAffEmpName,
            int? parentSrcLocId,
            string parentSrcLocName,
            int? parentDstLocId,
            string parentDstLocName,
            int? parentGrpLocId,
            string parentGrpLocName,
            int? sessionId,
            int? processId,
            int? deviceId,
            string dataIdString,
            int? masterToolId)
        {
            ID = iD;
            LogTime = logTime;
            Action = action;
            ActionString = actionString;
            Drawer = drawer;
            this.RoiID = RoiID;
            ToolID = toolID;
            PartNo = partNo;
            PartName = partName;
            LocSourceID = locSourceID;
            LocSourceName = locSourceName;
            LocDestID = locDestID;
            LocDestName = locDestName;
            LocGenericID = locGenericID;
            LocGenericName = locGenericName;
            WorkOrder = workOrder;
            EmployeeID = employeeID;
            EmployeeName = employeeName;
            AffectedEmployeeID = affectedEmployeeID;
            AffectedEmployeeName = affectedEmployeeName;
            GroupID = groupID;
            GroupName = groupName;
            Quantity = quantity;
            DataType = dataType;
            DataIDWas = dataIDWas;
            DataIDIs = dataIDIs;
            Data = data;
            ParentAffEmpId = parentAffEmpId;
            ParentAffEmpName = parentAffEmpName;
            ParentSrcLocId = parentSrcLocId;
            ParentSrcLocName = parentSrcLocName;
            ParentDstLocId = parentDstLocId;
            ParentDstLocName = parentDstLocName;
            ParentGrpLocId = parentGrpLocId;
            ParentGrpLocName = parentGrpLocName;
            SessionId = sessionId;
            ProcessId = processId;
            DeviceId = deviceId;
            DataIdString = dataIdString;
            MasterToolId = masterToolId;
        }

        public int ID { get; }
        public DateTime LogTime { get; }
        public LogActions Action { get; }
        public string ActionString { get; }
        public int? Drawer { get; }
        public int? RoiID { get; }
        public int? ToolID { get; }
        public string PartNo { get; }
        public string PartName { get; }
        public int? LocSourceID { get; }
        public string LocSourceName { get; }
        public int? LocDestID { get; }
        public string LocDestName { get; }
        public int? LocGenericID { get; }
        public string LocGenericName { get; }
        public string WorkOrder { get; }
        public int? EmployeeID { get; }
        public string EmployeeName { get; }
        public int? AffectedEmployeeID { get; }
        public string AffectedEmployeeName { get; }
        public int? GroupID { get; }
        public string GroupName { get; }
        public decimal? Quantity { get; }
        public int DataType { get; }
        public int? DataIDWas { get; }
        public int? DataIDIs { get; }
        public string Data { get; }
        public int? ParentAffEmpId { get; }
        public string ParentAffEmpName { get; }
        public int? ParentSrcLocId { get; }
        public string ParentSrcLocName { get; }
        public int? ParentDstLocId { get; }
        public string ParentDstLocName { get; }
        public int? ParentGrpLocId { get; }
        public string ParentGrpLocName { get; }
        public int? SessionId { get; }
        public int? ProcessId { get; }
        public int? DeviceId { get; }
        public string DataIdString { get; }
        public int? MasterToolId { get; }
    }
}
