/*
 * Bundles a location with its parent id, child ids and the employee and group profile relations,
 * and renders them as one log line. The constructor stores each part as given, without null
 * checks. LogInfo calls into Location and every profile relation and joins the child ids, so
 * Location and all three lists must be non-null before logging.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Database.DataObjects   
{
    public class LocationWithRelationshipInfo : ILoggable
    {
        public WcfLocation Location { get; }
        public int? ParentId { get; set; }
        public List<int> ChildIds { get; set; }
        public List<WcfProfileRelation> EmployeeProfiles { get; set; }
        public List<WcfProfileRelation> GroupProfiles { get; set; }

        public LocationWithRelationshipInfo(WcfLocation location, int? parentId, List<int> childIds, List<WcfProfileRelation> employeeProfiles, 
                                            List<WcfProfileRelation> groupProfiles)
        {
            Location = location;
            ParentId = parentId;
            ChildIds = childIds;
            EmployeeProfiles = employeeProfiles;
            GroupProfiles = groupProfiles;
        }
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Location = " + Location.LogInfo() + "; ");
            // A null ParentId is formatted as an empty value, giving "ParentId = ; ".
            sb.Append(string.Format("{0} = {1}; ", nameof(ParentId), ParentId));
            sb.Append("ChildIds = " + string.Join(",", ChildIds) + "; ");
            // Profile entries are comma-joined, and both profile sections end with a space rather
            // than "; ".
            sb.Append("EmployeeProfiles = " + string.Join(",", EmployeeProfiles.Select(p => p.LogInfo())) + " ");
            sb.Append("GroupProfiles = " + string.Join(",", GroupProfiles.Select(p => p.LogInfo())) + " ");
            return sb.ToString();
        }
    }
}
