/*
 * An issued token tied to one employee: the constructor passes the id as a string to the base
 * token with its issued-at, not-before and expiry values, and LogInfo puts EmployeeId ahead of the
 * base output. EmployeeName is set by neither the constructor nor LogInfo.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.ServiceModel;
using Common;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEmployeeToken : BaseWcfToken
    {
        [DataMember]
        public int EmployeeId { get; set; }
        [DataMember]
        public string EmployeeName { get; set; }

        public WcfEmployeeToken(int employeeId, long issuedAt, long notBefore, long expires) : base(employeeId.ToString(), issuedAt, notBefore, expires)
        {
            this.EmployeeId = employeeId;
        }

        public override string LogInfo()
        {
            StringBuilder s = new StringBuilder();
            s.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            s.Append(base.LogInfo());
            return s.ToString();
        }
    }
}
