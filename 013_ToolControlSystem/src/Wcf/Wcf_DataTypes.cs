/*
 * Data contracts for database stream requests. WcfDbStreamRequest is the base, with a data type,
 * an optional key and an optional event-query payload. Its KnownType list lets the derived request
 * kinds travel through base-typed members. WcfDbEventStreamRequest describes an event-log query
 * over a date range, in either a location-filter mode or a forensics mode aimed at one object or
 * one tool in a drawer; it can also be cloned, logged and checked against SQL date limits. The
 * tool-display and employee-update subclasses set their DataType in their constructors.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The KnownType entries let a data contract serializer send and receive these derived request
    /// types where a WcfDbStreamRequest is declared.
    /// </summary>
    [DataContract]
    [KnownType(typeof(WcfDbToolQuantityMonitorStreamRequest))]
    [KnownType(typeof(WcfCustomizationStreamRequest))]
    [KnownType(typeof(WcfToolDisplayStreamRequest))]
    [KnownType(typeof(WcfToolDisplay_DropOffCandidate_StreamRequest))]
    [KnownType(typeof(WcfToolDisplay_IssuedToolLockOut_StreamRequest))]
    [KnownType(typeof(WcfEmployeeUpdateStreamRequest))]
    public class WcfDbStreamRequest
    {
        [DataMember] public DbStreamDataTypes DataType { get; set; }
        [DataMember] public int? DataKey { get; set; }
        [DataMember] public WcfDbEventStreamRequest EventData { get; set; }

    }

    [DataContract]
    public class WcfDbEventStreamRequest
    {
        /// <summary>
        /// Parameterless constructor, used by Clone, which leaves every property at its default.
        /// </summary>
        public WcfDbEventStreamRequest()
        {
        }

        /// <summary>
        /// Non-forensics query: ObjectType is Empty and ObjectID carries the location id to filter
        /// by. Note that language comes before displayText here, while the other two constructors
        /// take displayText first.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime start, DateTime end, int filterLocationId, Languages language = Languages.English,
            string displayText = null)
        {
            StartTime = start;
            EndTime = end;
            IsForensicsMode = false;
            ObjectType = EventLogDataTypes.Empty;
            ObjectID = filterLocationId;
            Language = language;
            DisplayText = displayText;
        }

        /// <summary>
        /// Forensics query for one object of the given type between start and end.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime start, DateTime end, EventLogDataTypes objectType, int objectId, string displayText = null,
            Languages language = Languages.English)
        {
            IsForensicsMode = true;
            ObjectType = objectType;
            ObjectID = objectId;
            StartTime = start;
            EndTime = end;
            DisplayText = displayText;
            Language = language;
        }

        /// <summary>
        /// Forensics query for one tool: ObjectType is fixed to Tools, ObjectID holds the tool id,
        /// and the device location, drawer and target log action narrow the search further.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime start, DateTime end, int toolId, int deviceId, int drawer, LogActions targetAction, string displayText = null,
            Languages language = Languages.English)
        {
            TargetAction = targetAction;
            DeviceLocationID = deviceId;
            IsForensicsMode = true;
            ObjectType = EventLogDataTypes.Tools;
            ObjectID = toolId;
            Drawer = drawer;
            StartTime = start;
            EndTime = end;
            DisplayText = displayText;
            Language = language;
        }

        /// <summary>
        /// Copies every property, including the non-serialized DisplayText, into a new instance.
        /// All members are values or strings, so the copy shares no mutable state with the
        /// original.
        /// </summary>
        public WcfDbEventStreamRequest Clone()
        {
            return new WcfDbEventStreamRequest()
            {
                StartTime = StartTime,
                EndTime = EndTime,
                Language = Language,
                IsForensicsMode = IsForensicsMode,
                ObjectType = ObjectType,
                ObjectID = ObjectID,
                DeviceLocationID = DeviceLocationID,
                TargetAction = TargetAction,
                DisplayText = DisplayText,
                Drawer = Drawer,
            };
        }

        [DataMember] public DateTime StartTime { get; set; }
        [DataMember] public DateTime EndTime { get; set; }
        [DataMember] public Languages Language { get; set; }
        [DataMember] public bool IsForensicsMode { get; set; }
        [DataMember] public EventLogDataTypes ObjectType { get; set; }
        [DataMember] public int ObjectID { get; set; }
        [DataMember] public int? DeviceLocationID { get; set; }
        [DataMember] public LogActions? TargetAction { get; set; }
        [DataMember] public int Drawer { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so it is not part of the data contract and is lost in
        /// transport. Clone still copies it.
        /// </summary>
        public string DisplayText { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();

            info.Append($"{nameof(IsForensicsMode)} = {IsForensicsMode}; ");
            info.Append($"{nameof(ObjectType)} = {ObjectType}; ");
            info.Append($"{nameof(ObjectID)} = {ObjectID}; ");
            // Dates are written as day-month-year only, so the time of day does not appear in the
            // log.
            info.Append($"{nameof(StartTime)} = {StartTime:dd-MM-yyyy}; ");
            info.Append($"{nameof(EndTime)} = {EndTime:dd-MM-yyyy}; ");
            info.Append($"{nameof(Language)} = {Language}; ");
            if (DeviceLocationID != null)
            {
                info.Append($"{nameof(DeviceLocationID)} = {DeviceLocationID.Value}; ");
            }

            if (TargetAction != null)
            {
                info.Append($"{nameof(TargetAction)} = {TargetAction.Value}; ");
            }

            // Drawer is logged only when positive, so the default 0 is left out.
            if (Drawer > 0)
            {
                info.Append($"{nameof(Drawer)} = {Drawer}; ");
            }

            return info.ToString();
        }

        /// <summary>
        /// Returns one localized message per invalid date, or an empty list when both dates pass.
        /// Only the lower bound is checked, and the order of start and end is not compared.
        /// </summary>
        public List<string> Validate()
        {
            List<string> errorList = new List<string>();

            if (!IsValidSqlDate(StartTime))
            {
                errorList.Add(GUIStrings.DateStart + ": " + GUIStrings.InvalidParameter);
            }

            if (!IsValidSqlDate(EndTime))
            {
                errorList.Add(GUIStrings.DateEnd + ": " + GUIStrings.InvalidParameter);
            }

            return errorList;
        }

        /// <summary>
        /// SqlDateTime.MinValue is 1 January 1753. For example, a default DateTime of 1 January
        /// 0001, as left by the parameterless constructor, fails this check.
        /// </summary>
        private bool IsValidSqlDate(DateTime dateTime)
        {
            return dateTime >= SqlDateTime.MinValue.Value;
        }
    }

    [DataContract]
    public class WcfDbToolQuantityMonitorStreamRequest : WcfDbStreamRequest
    {
        [DataMember] public int LocationId { get; set; }
        [DataMember] public int? MasterToolId { get; set; }
    }

    [DataContract]
    public class WcfCustomizationStreamRequest : WcfDbStreamRequest
    {
        [DataMember] public int? EmployeeId { get; set; }
        [DataMember] public int? LocationId { get; set; }
        [DataMember] public int? CustomizationId { get; set; }
    }

    [DataContract]
    public class WcfToolDisplayStreamRequest : WcfDbStreamRequest
    {
        /// <summary>
        /// Fixes DataType to WcfToolDisplay. The derived tool-display request constructors run this
        /// first, so they inherit the same DataType.
        /// </summary>
        public WcfToolDisplayStreamRequest()
        {
            DataType = DbStreamDataTypes.WcfToolDisplay;
        }
    }

    [DataContract]
    public class WcfToolDisplay_DropOffCandidate_StreamRequest : WcfToolDisplayStreamRequest
    {
        public WcfToolDisplay_DropOffCandidate_StreamRequest(int filterByEmployeeId, int requestingEmployeeId)
        {
            FilterByEmployeeId = filterByEmployeeId;
            RequestingEmployeeId = requestingEmployeeId;
        }

        [DataMember] public int FilterByEmployeeId { get; set; }
        [DataMember] public int RequestingEmployeeId { get; set; }
    }

    [DataContract]
    public class WcfToolDisplay_IssuedToolLockOut_StreamRequest : WcfToolDisplayStreamRequest
    {
        public WcfToolDisplay_IssuedToolLockOut_StreamRequest(
            int filterByEmployeeId)
        {
            FilterByEmployeeId = filterByEmployeeId;
        }

        [DataMember] public int FilterByEmployeeId { get; set; }

        /// <summary>
        /// Keeps issued tools whose home location type is OpticalToolBox and that have no status
        /// whose type behaviour is ManagedOutOfBox. A null Status list counts as having no such
        /// status. For example, a toolbox tool with an empty status list is kept.
        /// </summary>
        public static List<WcfToolDisplay> FilterByToolboxTools(List<WcfToolDisplay> issuedTools)
        {
            return issuedTools.Where(it => it.HomeLocation.LocationType ==
                    LocationTypes.OpticalToolBox)
                .Where(it => it.Status == null ||
                             !it.Status.Any(s => s.StatusType.Behavior == StatusTypeBehaviors.ManagedOutOfBox)).ToList();
        }
    }

    [DataContract]
    public class WcfEmployeeUpdateStreamRequest : WcfDbStreamRequest
    {
        [DataMember] public string Badge { get; set; }

        /// <summary>
        /// Sets DataType to EmployeeUpdate so the request identifies itself as an employee update
        /// for the given badge.
        /// </summary>
        public WcfEmployeeUpdateStreamRequest(string badge)
        {
            Badge = badge;
            DataType = DbStreamDataTypes.EmployeeUpdate;
        }

        /// <summary>
        /// Private, so code outside the class must supply a badge through the public constructor.
        /// </summary>
        WcfEmployeeUpdateStreamRequest()
        {
        }
    }
}
