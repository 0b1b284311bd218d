using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A master tool with its data, kit template, maintenances, certifications and stock monitors.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMasterToolUpdate : ILoggable
    {
        [DataMember] public int[] Certifications { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public WcfMasterToolParentChild[] KitTemplate { get; set; }
        [DataMember] public WcfMasterMaintenance[] MasterMaintenances { get; set; }
        [DataMember] public WcfMasterTool MasterTool { get; set; }
        [DataMember] public WcfMasterToolData MasterToolData { get; set; }
        [DataMember] public WcfToolQuantityMonitor[] ToolQuantityMonitors { get; set; }
        [DataMember] public int[] UserDefinedFieldIndeces { get; set; }

        public WcfMasterToolUpdate()
        {
        }

        public WcfMasterToolUpdate(int id)
        {
            Id = id;
        }

        public WcfMasterToolUpdate(WcfMasterTool masterTool, int[] userDefinedFieldIndeces = null)
            : this(masterTool?.Id ?? 0)
        {
            MasterTool = masterTool;
            UserDefinedFieldIndeces = userDefinedFieldIndeces;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Certifications)} = [{string.Join(", ", Certifications ?? Enumerable.Empty<int>())}]; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(KitTemplate)} = [{string.Join(", ", KitTemplate?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(MasterMaintenances)} = [{string.Join(", ", MasterMaintenances?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(MasterTool)} = {MasterTool?.LogInfo()}; ");
            sb.Append($"{nameof(MasterToolData)} = {MasterToolData?.LogInfo()}; ");
            sb.Append($"{nameof(ToolQuantityMonitors)} = [{string.Join(", ", ToolQuantityMonitors?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(UserDefinedFieldIndeces)} = [{string.Join(", ", UserDefinedFieldIndeces ?? Enumerable.Empty<int>())}]; ");
            return sb.ToString();
        }
    }
}
