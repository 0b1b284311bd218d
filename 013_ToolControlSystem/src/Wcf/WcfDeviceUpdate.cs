/*
 * Data contract carrying an optional device, tool, master tool, default tool and parent location
 * id for an update. LogInfo concatenates the log text of whichever parts are present.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfDeviceUpdate
    {
        [DataMember] public WcfDevice Device { get; set; }
        [DataMember] public WcfTool Tool { get; set; }
        [DataMember] public WcfMasterTool MasterTool { get; set; }
        [DataMember] public WcfDefaultTool DefaultTool { get; set; }
        [DataMember] public int? ParentLocationId { get; set; }

        /// <summary>
        /// Appends each non-null part's own LogInfo text in a fixed order: Device, Tool,
        /// MasterTool, DefaultTool, then ParentLocationId. No separator is added between the parts.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();

            if (Device != null)
            {
                info.Append(Device.LogInfo());
            }
            if (Tool != null)
            {
                info.Append(Tool.LogInfo());
            }
            if (MasterTool != null)
            {
                info.Append(MasterTool.LogInfo());
            }
            if (DefaultTool != null)
            {
                info.Append(DefaultTool.LogInfo());
            }
            if (ParentLocationId != null)
            {
                info.Append($"{nameof(ParentLocationId)} : {ParentLocationId}; ");
            }
            // If nothing was appended, a fixed message replaces the empty string so the log line
            // is never blank.
            if (info.Length == 0)
            {
                info.Append("All update items were null");
            }
            return info.ToString();
        }

    }
}
