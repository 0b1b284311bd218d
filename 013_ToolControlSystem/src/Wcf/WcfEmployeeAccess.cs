/*
 * Carries an employee's password-login state over WCF: stored hash and salt, failed-login count,
 * last login and password-change times, a forced-change flag and a delete flag.
 */
using System;
using System.Linq;
using System.Text;
using Common;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Security.Cryptography;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEmployeeAccess
    {

        #region Data Members

        [DataMember]
        public Int32 EmployeeId { get; set; }

        [DataMember]
        public string PwHash { get; set; }

        [DataMember]
        public string PwSalt { get; set; }

        [DataMember]
        public Int32 NumFailedLogins { get; set; }

        [DataMember]
        public DateTime? LastLogin { get; set; }

        [DataMember]
        public DateTime? LastPwChange { get; set; }

        [DataMember]
        public bool ForcePwChange { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        #endregion


        /// <summary>
        /// Leaves PwHash and PwSalt out of the log. LastLogin appears only when set, while
        /// LastPwChange is always written and left empty when null.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            log.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            log.Append($"{nameof(NumFailedLogins)} = {NumFailedLogins}; ");
            if (LastLogin != null)
            {
                log.Append($"{nameof(LastLogin)} = {LastLogin.Value}; ");
            }
            log.Append($"{nameof(LastPwChange)} = {LastPwChange}; ");
            log.Append($"{nameof(ForcePwChange)} = {ForcePwChange}; ");
            log.Append($"{nameof(Delete)} = {Delete}; ");
            return log.ToString();
        }
    }
}
