/*
 * Groups every part of one employee change into a single message: the employee record, its access
 * data, its PIN, location profile relations, and group and certification id lists. Any part may be
 * null, and LogInfo skips null parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEmployeeUpdate : ILoggable
    {
        #region Data Members

        [DataMember]
        public WcfEmployee Employee { get; set; }

        [DataMember]
        public WcfEmployeeAccess EmployeeAccess { get; set; }

        [DataMember]
        public WcfEmployeePin EmployeePin { get; set; }

        [DataMember]
        public List<WcfProfileRelation> LocationProfiles { get; set; }
        
        [DataMember]
        public List<int> Groups { get; set; }

        [DataMember]
        public List<int> Certifications { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Joins each present part's own LogInfo and only counts for the lists; with every part
        /// null it returns an empty string. The PIN part logs presence only, via its LogInfo.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            if(Employee != null)
            {
                log.Append(Employee.LogInfo());
            }
            if(EmployeeAccess != null)
            {
                log.Append(EmployeeAccess.LogInfo());
            }
            if(EmployeePin != null)
            {
                log.Append(EmployeePin.LogInfo());
            }
            if(LocationProfiles != null)
            {
                log.Append($"{nameof(LocationProfiles)} count {LocationProfiles.Count()}; ");
            }
            if(Groups != null)
            {
                log.Append($"{nameof(Groups)} count {Groups.Count()}; ");
            }
            if (Certifications != null)
            {
                log.Append($"{nameof(Certifications)} count {Certifications.Count()}; ");
            }
            return log.ToString();
        }

        #endregion
    }
}
