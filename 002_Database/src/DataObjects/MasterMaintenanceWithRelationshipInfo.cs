/*
 * Pairs a master maintenance with a flag saying whether it has maintenances, and logs both.
 * MasterMaintenance must be set before LogInfo is called, because it is called directly.
 */
using System.Text;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.DataObjects
{
    public class MasterMaintenanceWithRelationshipInfo : ILoggable
    {
        public WcfMasterMaintenance MasterMaintenance { get; set; }
        public bool HasMaintenances { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MasterMaintenance.LogInfo());
            sb.Append(string.Format("{0} = {1}; ", nameof(HasMaintenances), HasMaintenances));            
            return sb.ToString();
        }
    }
}
