/*
 * Carries one tool's changes as a WCF data contract: either the full tool or just its ID,
 * maintenance and status entries, an issued-tool entry that only matters when UpdateIssuedTool is
 * set, kit children, optional quantity and pocket changes, and assigned employee IDs. LogInfo
 * turns whatever is present into one text record. It skips null parts, so a partly filled update
 * logs only what it carries.
 */
using System;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfToolUpdate
    {
        [DataMember]
        public int ToolID { get; set; }

        [DataMember]
        public WcfTool Tool { get; set; }

        [DataMember]
        public WcfToolMaintenance[] ToolMaintenances { get; set; }

        [DataMember]
        public WcfToolStatus[] ToolStatuses { get; set; }

        /// <summary>
        /// Set issued state for specified tool by providing an entry the current state of the <see cref="IssuedTool"/>
        /// </summary>
        [DataMember]
        public WcfIssuedTool IssuedTool { get; set; }

        /// <summary>
        /// This only needs to be set to true to update the issued state of the specified tool between the <see cref="WcfIssuedTool"/>
        /// </summary>
        [DataMember]
        public bool UpdateIssuedTool { get; set; }

        /// <summary>
        /// Fully populated tool child objects
        /// </summary>
        [DataMember]
        public WcfToolsParentChild[] KitTools { get; set; }

        [DataMember]
        public decimal? QuantityUpdate { get; set; }

        [DataMember]
        public int? PocketIdUpdate { get; set; }

        [DataMember]
        public int[] AssignedEmployeeIds { get; set; }

        #region ILoggable

        public string LogInfo()
        {
            StringBuilder logInfoBuilder = new StringBuilder();

            // When Tool is set, its own LogInfo stands in for the ID, so ToolID is only logged
            // when Tool is null.
            if(Tool != null)
            {
                logInfoBuilder.AppendLine(Tool.LogInfo());
            }
            else
            {
                logInfoBuilder.Append($"{nameof(ToolID)}: {ToolID}; ");
            }

            if(ToolMaintenances!= null)
            {
                // An empty array logs "count 0" and no entries; a null array logs nothing at all.
                logInfoBuilder.Append($"{nameof(ToolMaintenances)} count {ToolMaintenances.Count()}; ");
                foreach (WcfToolMaintenance toolMaintenance in ToolMaintenances)
                    logInfoBuilder.AppendLine(toolMaintenance.LogInfo());
            }

            if (ToolStatuses != null) 
            {
                logInfoBuilder.Append($"{nameof(ToolStatuses)} count {ToolStatuses.Count()}; ");
                foreach (WcfToolStatus toolStatus in ToolStatuses) 
                    logInfoBuilder.AppendLine(toolStatus.LogInfo());
            }

            // The flag is always logged, even when false, so the record shows whether IssuedTool
            // was meant to be applied.
            logInfoBuilder.Append($"{nameof(UpdateIssuedTool)}: {UpdateIssuedTool}; ");
            if(IssuedTool != null)
                logInfoBuilder.Append("IssuedTool: " + IssuedTool.LogInfo() + "; ");

            if (KitTools != null)
            {
                // Kit children are joined on a single line with commas. For example, two children
                // log as "KitTools count 2 = a,b; ".
                logInfoBuilder.AppendLine($"{nameof(KitTools)} count {KitTools.Count()} = " +
                    string.Join(",", KitTools.Select(kt => kt.LogInfo())) + "; "
                    );
            }

            // These two values are written with Append and no line break, so logFooter records
            // whether either was written and a newline is needed to close that line.
            bool logFooter = false;
            if (QuantityUpdate.HasValue) 
            {
                logInfoBuilder.Append($"{nameof(QuantityUpdate)}: {QuantityUpdate}; ");
                logFooter = true;
            }

            if (PocketIdUpdate.HasValue)
            {
                logInfoBuilder.Append($"{nameof(PocketIdUpdate)}: {PocketIdUpdate}; ");
                logFooter = true;
            }

            // An empty array still logs the label with nothing after it, which tells it apart from
            // null, where nothing is logged.
            if (AssignedEmployeeIds != null)
                logInfoBuilder.AppendLine("AssignedEmployeeIds: " + string.Join(",", AssignedEmployeeIds));

            // Example: with only QuantityUpdate = 2.5 set, this part logs "QuantityUpdate: 2.5; "
            // followed by a newline.
            if (logFooter)
                logInfoBuilder.Append(Environment.NewLine);

            return logInfoBuilder.ToString();
        }

        #endregion // ILoggable
    }
}
