/*
 * Defines hot-link menu options: a base option keyed by menu group, object type and id, with a
 * home location, plus subclasses for locations, clearing a tool status, and employee signatures.
 * Subclasses expose Id or HomeLocationId under their own names and override GetSubId to add a
 * second key part. ReturnDistinct uses that key to drop duplicate options from a list.
 */
using ToolControlSystem.Enums;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlSystem.DisplayClasses
{
    public class HotLinkOption : BaseObjectTarget
    {
        public HotLinkMenuGroupTypes GroupMenuType { get; }
        public HotLinkObjectTypes ObjectType { get; } // the object type for the link

        public HotLinkOption(HotLinkMenuGroupTypes groupType, HotLinkObjectTypes objectType,  int id, int homeLocationId = -1) : base(id, homeLocationId)
        {
            GroupMenuType = groupType;
            ObjectType = objectType;
        }

 
        /// <summary>
        /// On an EmployeeSignatureHotLinkOption this also changes LocationSourceId, since that
        /// property reads HomeLocationId.
        /// </summary>
        public void SetHomeLocation(int homeLocationId)
        {
            HomeLocationId = homeLocationId;
        }

        /// <summary>
        /// Second key part for ReturnDistinct; -1 means none, so base options are told apart only
        /// by id, object type and menu group.
        /// </summary>
        public virtual int GetSubId()
        {
            return -1;
        }

        public override string LogInfo()
        {
            return $"{base.LogInfo()} {nameof(GroupMenuType)}:{GroupMenuType}; "  +
                $"{nameof(ObjectType)}:{ObjectType};";            
        }
    }

    public class LocationHotLinkOption : HotLinkOption
    {
        public LocationHotLinkOption(HotLinkMenuGroupTypes groupType, int locationId, int homeLocationId) :
            base(groupType, HotLinkObjectTypes.Location, locationId, homeLocationId)
        {
        }

        /// <summary>
        /// Not set by the constructor; it keeps the enum default until assigned.
        /// </summary>
        public LocationTypes LocationType { get; set; }

        public override string LogInfo()
        {
            return $"{base.LogInfo()} {nameof(LocationType)}:{LocationType};";
        }
    }

    public class ClearToolStatusHotLinkOption : HotLinkOption
    {
        public ClearToolStatusHotLinkOption(int toolId, int homeLocationId, int statusId) : 
            base(HotLinkMenuGroupTypes.ClearStatus, HotLinkObjectTypes.Tool, toolId, homeLocationId)
        {
            StatusId = statusId;
        }

        public int ToolId => Id;

        public int StatusId { get; }


        /// <summary>
        /// Lets two clear-status options for the same tool but different statuses both survive
        /// ReturnDistinct.
        /// </summary>
        public override int GetSubId()
        {
            return StatusId;
        }

        public override string LogInfo()
        {
            return $"{base.LogInfo()} {nameof(StatusId)}:{StatusId};";
        }
    }

    public class EmployeeSignatureHotLinkOption : HotLinkOption
    {
        /// <summary>
        /// A null session id or device id becomes -1, and the source location is stored as the home
        /// location.
        /// </summary>
        public EmployeeSignatureHotLinkOption(HotLinkMenuGroupTypes groupType, int? sessionId, int locationSourceId, int? deviceId, 
            int locationDestId) :
            base(groupType, HotLinkObjectTypes.EmployeeSignature, sessionId??-1, locationSourceId)
        {
            DeviceId = deviceId??-1;
            LocationDestId = locationDestId;
        }

        public int SessionId => Id;
        public int DeviceId { get; }
        public int LocationSourceId => HomeLocationId;
        public int LocationDestId { get; }

        public override int GetSubId()
        {
            return DeviceId;
        }

        public override string LogInfo()
        {
            return $"{base.LogInfo()} {nameof(DeviceId)}:{DeviceId}; " +
                $"{nameof(LocationDestId)}:{LocationDestId};";
        }
    }


    public static class HotLinkExtensions
    {
        /// <summary>
        /// Keeps the first option of each group with equal Id, ObjectType, GetSubId() and
        /// GroupMenuType, in first-seen order; HomeLocationId is not part of the key. E.g. options
        /// for tool 5 with statuses 2 and 3 both remain, while two plain options with the same id,
        /// type and menu collapse to one.
        /// </summary>
        public static List<HotLinkOption> ReturnDistinct(this List<HotLinkOption> links)
        {
            return links.GroupBy(e => new { e.Id, e.ObjectType, SubId = e.GetSubId() , Menu = e.GroupMenuType})
                .Select(g => g.First()).ToList();
        }
    }
}
