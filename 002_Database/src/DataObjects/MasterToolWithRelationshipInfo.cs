/*
 * Holds a master tool together with its master maintenances, kit template entries and kit parents,
 * and LogInfo writes them in that order. Every part is null-checked here. A null part is skipped
 * together with its label, while an empty list still writes its label with nothing after it.
 */
using System.Collections.Generic;
using System.Text;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;

namespace Database.DataObjects
{
    public class MasterToolWithRelationshipInfo : ILoggable
    {
        public WcfMasterTool MasterTool { get; set; }
        public List<WcfMasterMaintenance> MasterMaintenances { get; set; }
        public List<WcfMasterToolParentChild> KitTemplate { get;set; }
        public List<WcfMasterToolParentChild> KitParents { get; set; }

        /// <summary>
        /// Virtual, so a derived type can extend or replace this output.
        /// </summary>
        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            if (MasterTool != null)
            {
                sb.Append(MasterTool.LogInfo());
            }
            if (MasterMaintenances != null)
            {
                sb.Append("MasterMaintenances: ");
                // Entries in a section are appended back to back, with no separator added between
                // them.
                foreach (var maintenance in MasterMaintenances)
                {
                    sb.Append(maintenance.LogInfo());
                }
            }
            if (KitTemplate != null)
            {
                sb.Append("KitTemplate: ");
                foreach (var kitMaster in KitTemplate)
                {
                    sb.Append(kitMaster.LogInfo());
                }
            }
            if (KitParents != null)
            {
                sb.Append("KitParents: ");
                foreach (var kitParent in KitParents)
                {
                    sb.Append(kitParent.LogInfo());
                }
            }
            return sb.ToString();
        }
    }
}
