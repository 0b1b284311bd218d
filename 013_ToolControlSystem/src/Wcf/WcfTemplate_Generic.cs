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
    /// A generic location of a template.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTemplate_Generic : ILoggable
    {
        [DataMember] public int GenericId { get; set; }
        [DataMember] public int TemplateId { get; set; }
        [DataMember] public bool WorkOrderEnabled { get; set; }

        public WcfTemplate_Generic()
        {
        }

        public WcfTemplate_Generic(int templateId, int genericId, bool workOrderEnabled)
        {
            TemplateId = templateId;
            GenericId = genericId;
            WorkOrderEnabled = workOrderEnabled;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(GenericId)} = {GenericId}; ");
            sb.Append($"{nameof(TemplateId)} = {TemplateId}; ");
            sb.Append($"{nameof(WorkOrderEnabled)} = {WorkOrderEnabled}; ");
            return sb.ToString();
        }
    }
}
