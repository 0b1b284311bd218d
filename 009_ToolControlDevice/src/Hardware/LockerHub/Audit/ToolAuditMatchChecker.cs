using System;
using System.Collections.Generic;
using System.Linq;
using Database;
using Database.Update;
using GuiShared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    /// <summary>
    /// Decides whether a tool matches one audit type at a time; the current audit type is held as
    /// state, so instances are not meant to be shared across concurrent checks.
    /// </summary>
    public class ToolAuditMatchChecker
    {
        private readonly Dictionary<int, List<int>> mStatusDictionary;
        private readonly Dictionary<int, List<int>> mMaintenanceDictionary;

        //Populated per audit through SetAuditTypeForCheck() when needed
        private WcfAuditType mAuditType;
        private List<int> mFilteredStatusIds;
        private List<int> mFilteredMaintenanceTypeIds;

        /// <summary>
        /// Loads the status and maintenance type filters once, for the audits flagged with Status
        /// or Maintenance, so later checks avoid database access; duplicate audit Ids in the list
        /// make ToDictionary throw.
        /// </summary>
        public ToolAuditMatchChecker(IDeviceInfo deviceInfo, List<WcfAuditType> auditList)
        {
            using var connection = DalFactory.GetDbConnection(deviceInfo.DbConnectionString);
            connection.Open();
            var statusTypeDb = new AuditTypesStatusTypesDb(connection);
            mStatusDictionary = auditList.Where(a => a.ToolType.HasFlag(AuditToolTypes.Statused)).ToDictionary(a => a.Id, a => statusTypeDb.GetStatusTypesForAuditType(a.Id));

            var maintTypeDb = new AuditTypesMaintenanceTypesDb(connection);
            mMaintenanceDictionary = auditList.Where(a => a.ToolType.HasFlag(AuditToolTypes.Maintenanced)).ToDictionary(a => a.Id, a => maintTypeDb.GetMaintenanceTypesForAuditType(a.Id));
        }

        public void SetAuditTypeForCheck(WcfAuditType auditType)
        {
            // Filters are only reloaded when the audit Id changes; a flag that is not set leaves
            // the previous filter list in place.
            if (mAuditType?.Id != auditType.Id)
            {
                mAuditType = auditType;
                if (mAuditType.ToolType.HasFlag(AuditToolTypes.Statused))
                {
                    mFilteredStatusIds = mStatusDictionary[mAuditType.Id];
                }
                if (auditType.ToolType.HasFlag(AuditToolTypes.Maintenanced))
                {
                    mFilteredMaintenanceTypeIds = mMaintenanceDictionary[mAuditType.Id];
                }
            }
        }

        /// <summary>
        /// Sets state directly, bypassing the dictionaries loaded in the constructor.
        /// </summary>
        public void InjectAuditInfoForCheck(WcfAuditType auditType, List<int> filteredStatusIds, List<int> filteredMaintenanceTypeIds)
        {
            mAuditType = auditType;
            mFilteredStatusIds = filteredStatusIds;
            mFilteredMaintenanceTypeIds = filteredMaintenanceTypeIds;
        }

        public bool DoesToolMatchCurrentAuditType(ToolDisplay tool)
        {
            // With no audit type selected, nothing matches.
            if (mAuditType == null)
            {
                return false;
            }
            else if (tool == null)
            {
                // An empty compartment matches only audits that cover every compartment.
                return mAuditType.ToolType == AuditToolTypes.None;
            }
            // A tool not placed in a compartment never matches.
            if (tool.CompartmentInfo == null)
            {
                return false;
            }
            // A plain audit (no tool type) matches every tool.
            if (mAuditType.ToolType == AuditToolTypes.None)
            {
                return true;
            }
            // An alerted status matches Expired audits before any status or maintenance filtering
            // is applied.
            if (mAuditType.ToolType.HasFlag(AuditToolTypes.Alerted) && tool.IsStatusAlerted)
            {
                return true;
            }
            //When match a Tool to an Audit based on its Status, we need to check if that specific Audit supports Tools
            //with the matching Statuses.  If the Audit doesn't contain any mFilteredStatusIds, then it supports all
            //Statuses and the Tool matches
            if (mAuditType.ToolType.HasFlag(AuditToolTypes.Statused))
            {
                //If mFilteredStatusIds exists, we need to check if the Audit contains any of the Tool's Status Ids.
                if (mFilteredStatusIds.Count > 0)
                {
                    if (tool.ToolStatusesCollection.Any(ts => mFilteredStatusIds.Contains(ts.StatusType.Id)))
                    {
                        return true;
                    }
                }
                //If mFilteredStatusIds is empty, then we just need to check if the Tool has any Status
                else if (tool.ToolStatusesCollection.Count > 0)
                {
                    return true;
                }
            }
            //Similar Status check above, but based on Maintenance Types
            if (mAuditType.ToolType.HasFlag(AuditToolTypes.Maintenanced))
            {
                // An empty filter means any maintenance type matches, so the tool only needs at
                // least one maintenance record.
                if (mFilteredMaintenanceTypeIds.Count > 0)
                {
                    if (tool.ToolMaintenances.Any(tm => mFilteredMaintenanceTypeIds.Contains(tm.MasterMaintenance.MaintenanceTypeId)))
                    {
                        return true;
                    }
                }
                else if (tool.ToolMaintenances.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
