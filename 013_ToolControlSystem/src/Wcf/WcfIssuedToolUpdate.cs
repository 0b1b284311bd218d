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
    /// An issue or a return of a tool, by the employee EmployeeId.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfIssuedToolUpdate : ILoggable
    {
        [DataMember] public int EmployeeId { get; set; }
        [DataMember] public bool IsAdminOverride { get; set; }
        [DataMember] public WcfIssuedTool IssuedTool { get; set; }
        [DataMember] public decimal QuantityToIssue { get; set; }
        [DataMember] public decimal QuantityToReturn { get; set; }

        public WcfIssuedToolUpdate()
        {
        }

        public WcfIssuedToolUpdate(WcfIssuedTool issuedTool, int employeeId, decimal quantityToIssue = 0, decimal quantityToReturn = 0, bool isAdminOverride = false)
        {
            IssuedTool = issuedTool;
            EmployeeId = employeeId;
            QuantityToIssue = quantityToIssue;
            QuantityToReturn = quantityToReturn;
            IsAdminOverride = isAdminOverride;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            sb.Append($"{nameof(IsAdminOverride)} = {IsAdminOverride}; ");
            sb.Append($"{nameof(IssuedTool)} = {IssuedTool?.LogInfo()}; ");
            sb.Append($"{nameof(QuantityToIssue)} = {QuantityToIssue}; ");
            sb.Append($"{nameof(QuantityToReturn)} = {QuantityToReturn}; ");
            return sb.ToString();
        }
    }
}
