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
    /// A tool, or a quantity of a consumable, issued to an employee.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfIssuedTool : ILoggable
    {
        [DataMember] public int EmployeeId { get; set; }
        [DataMember] public int? GenericId { get; set; }
        [DataMember] public bool InTransit { get; set; }
        [DataMember] public IssueBehavior IssueBehavior { get; set; }
        [DataMember] public DateTime IssuedTime { get; set; }
        [DataMember] public int? LocationId { get; set; }
        [DataMember] public int LoggingToolId { get; set; }
        [DataMember] public decimal Quantity { get; set; }
        [DataMember] public int ToolId { get; set; }
        [DataMember] public string WorkOrder { get; set; }

        public WcfIssuedTool Copy()
        {
            return (WcfIssuedTool)MemberwiseClone();
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            sb.Append($"{nameof(GenericId)} = {GenericId}; ");
            sb.Append($"{nameof(InTransit)} = {InTransit}; ");
            sb.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");
            sb.Append($"{nameof(IssuedTime)} = {IssuedTime}; ");
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(LoggingToolId)} = {LoggingToolId}; ");
            sb.Append($"{nameof(Quantity)} = {Quantity}; ");
            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            sb.Append($"{nameof(WorkOrder)} = {WorkOrder}; ");
            return sb.ToString();
        }
    }
}
