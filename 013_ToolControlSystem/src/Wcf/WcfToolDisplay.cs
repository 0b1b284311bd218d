/*
 * Groups display bundles sent over the data contract. There is an issued tool with its employee
 * and locations, and maintenance and status entries paired with their type records. There is also
 * a full tool view joining the tool, its master, home location, pocket, compartment and related
 * lists, plus an in-process record with display names. The two JSON-logging bundles build a
 * Newtonsoft JObject and render it as one compact line, while the in-process record writes
 * semicolon-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [Serializable]
    public class WcfIssuedToolDisplay : ILoggable
    {
        /// <summary>
        /// These members default to null, and LogInfo tolerates any of them being missing.
        /// </summary>
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; } = null;
        [DataMember]
        public WcfEmployee Employee { get; set; } = null;

        [DataMember]
        public WcfLocation Location { get; set; } = null;

        [DataMember]
        public WcfLocationGeneric SubLocation { get; set; } = null;

        /// <summary>
        /// Each member logs through its own LogInfo string. A null member becomes a JSON null
        /// instead of being left out, so all four keys are always present.
        /// </summary>
        public JObject LogInfo_JObject()
        {
            JObject jObj = new JObject()
            {
                [nameof(IssuedTool)] = IssuedTool?.LogInfo(),
                [nameof(Employee)] = Employee?.LogInfo(),
                [nameof(Location)] = Location?.LogInfo(),
                [nameof(SubLocation)] = SubLocation?.LogInfo()
            };

            return jObj;
        }

        public string LogInfo()
        {
            // Formatting.None renders the object without indentation or line breaks.
            return LogInfo_JObject().ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    [DataContract]
    [Serializable]
    public class WcfToolMaintenanceDisplay
    {
        [DataMember]
        public WcfToolMaintenance ToolMaintenance { get; set; }
        [DataMember]
        public WcfMasterMaintenance MasterMaintenance { get; set; }
        [DataMember]
        public WcfMaintenanceType Type { get; set; }
    }

    [DataContract]
    [Serializable]
    public class WcfToolStatusDisplay
    {
        [DataMember]
        public WcfToolStatus ToolStatus { get; set; }
        [DataMember]
        public WcfStatusType StatusType { get; set; }
        [DataMember]
        public WcfEmployee Employee { get; set; }
    }

    [DataContract]
    [Serializable]
    public class WcfToolDisplay : ILoggable, ITagLookupResult
    {
        public const char HomeLocationPathDelimiter = '/';

        [DataMember]
        public WcfTool Tool { get; set; }
        [DataMember]
        public WcfMasterTool MasterTool { get; set; }
        [DataMember]
        public WcfLocation HomeLocation { get; set; }
        [DataMember]
        public WcfIssuedToolDisplay IssuedTool { get; set; }
        [DataMember]
        public List<WcfToolMaintenanceDisplay> Maintenance { get; set; }
        [DataMember]
        public List<WcfToolStatusDisplay> Status { get; set; }
        [DataMember]
        public WcfUnit IssueUnit { get; set; }
        [DataMember]
        public string HomeLocationPath { get; set; }
        [DataMember]
        public string KitParentDescription { get; set; }
        [DataMember]
        public WcfPocket Pocket { get; set; }
        [DataMember]
        public WcfCompartment Compartment { get; set; }
        [DataMember]
        public StatusTypeSupportedDevices SupportedStatusesType { get; set; }
		[DataMember]
		public string TrackingTag { get; set; }
        [DataMember]
        public WcfEmployee Originator { get; set; }
        [DataMember]
        public List<int> AssignedEmployeeIds { get; set; }

        /// <summary>
        /// Lists are reduced to their counts, so three maintenance entries log as "Count=3". A null
        /// list logs as "Count=" because the null count interpolates as empty text. IssuedTool is
        /// nested as a JObject, so its keys stay structured inside this JSON. SupportedStatusesType
        /// is a non-nullable enum and is always written.
        /// </summary>
        public JObject LogInfo_JObject()
        {
            JObject jObj = new JObject()
            {
                [nameof(Tool)] = Tool?.LogInfo(),
                [nameof(MasterTool)] = MasterTool?.LogInfo(),
                [nameof(HomeLocation)] = HomeLocation?.LogInfo(),
                [nameof(IssuedTool)] = IssuedTool?.LogInfo_JObject(),
                [nameof(Maintenance)] = $"Count={Maintenance?.Count}",
                [nameof(Status)] = $"Count={Status?.Count}",
                [nameof(IssueUnit)] = IssueUnit?.LogInfo(),
                [nameof(HomeLocationPath)] = HomeLocationPath,
                [nameof(KitParentDescription)] = KitParentDescription,
                [nameof(Pocket)] = Pocket?.LogInfo(),
                [nameof(Compartment)] = Compartment?.LogInfo(),
                [nameof(SupportedStatusesType)] = SupportedStatusesType.ToString(),
                [nameof(TrackingTag)] = TrackingTag,
                [nameof(Originator)] = Originator?.LogInfo(),
                [nameof(AssignedEmployeeIds)] = $"Count={AssignedEmployeeIds?.Count}",
            };
            return jObj;
        }

        public string LogInfo()
        {
            return LogInfo_JObject().ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    /// <summary>
    /// Holds the ids and start details of an in-process record, together with display names for the
    /// employees and location it refers to.
    /// </summary>
    [DataContract]
    [Serializable]
    public class WcfToolInProcess : ILoggable
    {
        [DataMember]
		[ExcludeFromUpdateTest]
		public int Id { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public int? ToolID { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public int? PersonalToolID { get; set; }
		[DataMember]
		public int? TrackingID { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public DateTime StartTime { get; set; }
		[DataMember]
		[ExcludeFromUpdateTest]
		public int OriginatorID { get; set; }
		[DataMember]
		public int RespEmpId { get; set; }
        [DataMember]
        public int LocationId { get; set; }
        [DataMember]
        public int? Compartment { get; set; }
        [DataMember]
        public int? DestLocationId { get; set; }
        [DataMember]
        public int? DestEmpId { get; set; }
        [DataMember]
        [ExcludeFromUpdateTest]
        public string LocationDisplayName { get; set; }
        [DataMember]
        [ExcludeFromUpdateTest]
        public WcfNameId IssuedToEmp { get; set; }
        [DataMember]
        [ExcludeFromUpdateTest]
        public string OriginatorDisplayName { get; set; }
        [DataMember]
        [ExcludeFromUpdateTest]
        public string RespEmpDisplayName { get; set; }
        [DataMember]
        [ExcludeFromUpdateTest]
        public string DestEmpDisplayName { get; set; }

        /// <summary>
        /// Besides the three keys, every other property is left unchanged on this instance,
        /// including ToolID and the location and employee ids.
        /// </summary>
        public void ImportStartInfo(WcfToolInProcess startInfo)
        {
            // Only copy the keys used to find what we need
            Id = startInfo.Id;
            OriginatorID = startInfo.OriginatorID;
            StartTime = startInfo.StartTime;
        }

        /// <summary>
        /// Writes "Name = value;" pairs with no space after the semicolon. Nullable ids print
        /// nothing after the equals sign when null, for example "ToolID = ;". Each display name is
        /// added only when it is non-null. RespEmpId and LocationId are written next to their
        /// display names rather than with the other ids.
        /// </summary>
        public string LogInfo()
        {
            System.Text.StringBuilder myInfo = new System.Text.StringBuilder();
            myInfo.Append(string.Format("{0} = {1};", nameof(Id), Id));
            myInfo.Append(string.Format("{0} = {1};", nameof(ToolID), ToolID));
            myInfo.Append(string.Format("{0} = {1};", nameof(PersonalToolID), PersonalToolID));
            myInfo.Append(string.Format("{0} = {1};", nameof(TrackingID), TrackingID));
            // Without a format provider, StartTime is formatted with the current culture's default
            // date and time pattern.
            myInfo.Append(string.Format("{0} = {1};", nameof(StartTime), StartTime));
            myInfo.Append(string.Format("{0} = {1};", nameof(OriginatorID), OriginatorID));
            myInfo.Append(string.Format("{0} = {1};", nameof(Compartment), Compartment));
            myInfo.Append(string.Format("{0} = {1};", nameof(DestLocationId), DestLocationId));
            myInfo.Append(string.Format("{0} = {1};", nameof(DestEmpId), DestEmpId));

            if (OriginatorDisplayName != null)
            {
                myInfo.Append("OriginatorDisplayName = " + OriginatorDisplayName + ";");
            }
            myInfo.Append(string.Format("{0} = {1};", nameof(RespEmpId), RespEmpId));
            if (RespEmpDisplayName != null)
            {
                myInfo.Append("RespEmpDisplayName = " + RespEmpDisplayName + ";");
            }
            myInfo.Append(string.Format("{0} = {1};", nameof(LocationId), LocationId));
            if (LocationDisplayName != null)
            {
                myInfo.Append("LocationDisplayName = " + LocationDisplayName + ";");
            }
            if (IssuedToEmp != null)
            {
                myInfo.Append("IssuedToEmp = " + IssuedToEmp.LogInfo() + ");");
            }
            if (DestEmpDisplayName != null)
            {
                myInfo.Append("DestEmpDisplayName = " + DestEmpDisplayName + ";");
            }
            return myInfo.ToString();
        }
    }
}
