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
    /// A generic location of a template being edited.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct WcfTemplateGenericJunction : ILoggable
    {
        [DataMember] public int GenericId { get; set; }
        [DataMember] public bool WorkOrderEnabled { get; set; }

        public WcfTemplateGenericJunction(int genericId, bool workOrderEnabled)
        {
            GenericId = genericId;
            WorkOrderEnabled = workOrderEnabled;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(GenericId)} = {GenericId}; ");
            sb.Append($"{nameof(WorkOrderEnabled)} = {WorkOrderEnabled}; ");
            return sb.ToString();
        }
    }
}
