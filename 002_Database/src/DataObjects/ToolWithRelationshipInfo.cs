/*
 * Bundles a tool with its issued, status and maintenance flags, its parent link and its child
 * links. It logs them as one compact JSON object built by LogInfo_JObject.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Database.DataObjects   
{
    public class ToolWithRelationshipInfo : ILoggable
    {
        public WcfTool Tool { get; }
        public bool IsIssued { get; set; }
        public bool HasStatus { get; set; }
        public bool HasMaintenances { get; set; }
        public WcfToolsParentChild Parent { get; }
        public WcfToolsParentChild[] Children { get; set; }
        public ToolWithRelationshipInfo(WcfTool tool, bool isIssued, bool hasStatus, bool hasMaintenances, WcfToolsParentChild parent, WcfToolsParentChild[] children)
        {
            Tool = tool;
            IsIssued = isIssued;
            HasStatus = hasStatus;
            HasMaintenances = hasMaintenances;
            Parent = parent;
            Children = children;
        }
        /// <summary>
        /// Serialized without indentation, so the whole record stays on a single log line.
        /// </summary>
        public string LogInfo()
        {
            return LogInfo_JObject().ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Tool and Parent use null-conditional calls, so a missing one becomes a JSON null instead
        /// of throwing.
        /// </summary>
        public JObject LogInfo_JObject()
        {
            var obj = new JObject()
            {
                ["Tool"] = Tool?.LogInfo(),
                ["IsIssued"] = IsIssued,
                ["HasStatus"] = HasStatus,
                ["HasMaintenances"] = HasMaintenances,
                ["Parent"] = Parent?.LogInfo(),
            };
            // Children has three cases. When it is null, it is written as null. When it has more
            // than 20 entries, for example 35, only the string "Count=35" is written. With 20 or
            // fewer, each child's log string goes into an array.
            if (Children == null)
            {
                obj.Add("Children", null);
            }
            else if (Children?.Length > 20)
            {
                obj.Add("Children", $"Count={Children.Length}");
            }
            else
            {
                obj.Add("Children", new JArray(Children.Select(c => c.LogInfo())));
            }
            return obj;
        }
    }
}
