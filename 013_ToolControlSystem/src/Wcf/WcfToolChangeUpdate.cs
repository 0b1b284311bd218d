/*
 * Bundles the changes to one tool, identified by Id, into a single data contract message. It can
 * carry an optional replacement tool record, quantity, pocket and compartment updates, and issue,
 * status and maintenance changes. It can also carry kit links, event logs, new master info, and
 * employee assignment adds and removes. The constructor sets everything at once, and LogInfo
 * writes the Id followed by whichever parts are present.
 */
using System.Runtime.Serialization;
using System.Linq;
using System;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [Serializable]
    public class WcfToolChangeUpdate : ILoggable
    {
        [DataMember]
        public int Id { get; set; }
        /// <summary>
        /// This holds a whole tool record rather than single changed fields, and LogInfo inlines
        /// that record's own LogInfo text.
        /// </summary>
        [DataMember]
        public WcfTool ToolChange { get; set; }
        [DataMember]
        public decimal? QuantityChange { get; set; }
        [DataMember]
        public int? PocketIdUpdate { get; set; }
        [DataMember]
        public int? CompartmentNumberUpdate { get; set; }
        [DataMember]
        public WcfIssuedToolUpdate IssuedToolChange { get; set; }
        [DataMember]
        public WcfToolStatusUpdate[] ToolStatusChanges { get; set; }
        [DataMember]
        public WcfToolMaintenance[] ToolMaintenanceChanges { get; set; }
        [DataMember]
        public WcfToolsParentChild[] KitTools { get; set; }
        [DataMember]
        public WcfEventLog[] IncludedEventLogs { get; set; }
        [DataMember]
        public WcfNewToolMasterInfo NewToolMasterInfo { get; set; }
        [DataMember]
        public int[] AssignedEmployeeAdds { get; set; }
        [DataMember]
        public int[] AssignedEmployeeRemoves { get; set; }

        /// <summary>
        /// It has no DataMember attribute, so data contract serialization leaves it out and it does
        /// not travel with the serialized message.
        /// </summary>
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public bool ForceMaintenanceUpdateEvent { get; set; }

        /// <summary>
        /// Appends the Id, then the tool record and every maintenance and status entry, then each
        /// optional part only when it is non-null. Event logs are reduced to their count, so three
        /// logs write "IncludedEventLogs: 3".
        /// </summary>
        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            info.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            if (ToolChange != null)
            {
                info.Append(ToolChange.LogInfo());
            }
            // Both arrays must be non-null here; the constructor provides this by substituting
            // empty arrays for null arguments.
            ToolMaintenanceChanges.ToList().ForEach(m => info.Append(m.LogInfo()));
            ToolStatusChanges.ToList().ForEach(s => info.Append(s.LogInfo()));
            if (IssuedToolChange != null)
            {
                info.Append("IssuedToolChange: " + IssuedToolChange.LogInfo() + "; ");
            }
            if (QuantityChange != null)
            {
                info.Append(string.Format("{0}: {1}; ", nameof(QuantityChange), QuantityChange));
            }
            if (PocketIdUpdate != null)
            {
                info.Append(string.Format("{0}: {1}; ", nameof(PocketIdUpdate), PocketIdUpdate));
            }
            if (CompartmentNumberUpdate != null)
            {
                info.Append(string.Format("{0}: {1}; ", nameof(CompartmentNumberUpdate), CompartmentNumberUpdate));
            }
            if (NewToolMasterInfo != null)
            {
                info.Append("NewToolMasterInfo: " + NewToolMasterInfo.LogInfo());
            }
            if (KitTools != null)
            {
                info.Append("KitTools: " + string.Join(",", KitTools.Select(kt => kt.LogInfo())));
            }
            if (IncludedEventLogs != null)
            {
                info.Append(string.Format("{0}: {1}", nameof(IncludedEventLogs), IncludedEventLogs.Length));
            }
            if (AssignedEmployeeAdds != null)
            {
                info.Append("AssignedEmployeeAdds: " + string.Join(",", AssignedEmployeeAdds));
            }
            if (AssignedEmployeeRemoves != null)
            {
                info.Append("AssignedEmployeeRemoves: " + string.Join(",", AssignedEmployeeRemoves));
            }
            return info.ToString();
        }

        /// <summary>
        /// Every parameter except id is optional. Null status, maintenance and event-log arrays
        /// become empty arrays. kitTools and the two employee arrays stay null, and LogInfo skips
        /// them when they are. newCompartmentId is stored as CompartmentNumberUpdate.
        /// </summary>
        public WcfToolChangeUpdate(int id, WcfTool tool = null, WcfIssuedToolUpdate issuedTool = null,
            WcfToolStatusUpdate[] toolStatuses = null, WcfToolMaintenance[] toolMaintenances = null,
            WcfNewToolMasterInfo newToolMasterInfo = null, WcfEventLog[] extraEventLogs = null, WcfToolsParentChild[] kitTools = null,
            int? newPocketId = null, int? newCompartmentId = null,
            int[] assignedEmployeeAdds = null, int[] assignedEmployeeRemoves = null)
        {
            Id = id;
            ToolChange = tool;
            IssuedToolChange = issuedTool;
            ToolStatusChanges = toolStatuses ?? new WcfToolStatusUpdate[] { };
            ToolMaintenanceChanges = toolMaintenances ?? new WcfToolMaintenance[] { };
            IncludedEventLogs = extraEventLogs ?? new WcfEventLog[] { };
            NewToolMasterInfo = newToolMasterInfo;
            KitTools = kitTools;
            PocketIdUpdate = newPocketId;
            CompartmentNumberUpdate = newCompartmentId;
            AssignedEmployeeAdds = assignedEmployeeAdds;
            AssignedEmployeeRemoves = assignedEmployeeRemoves;
        }
    }
}
