using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    /// <summary>
    /// Decides, per compartment, whether any of the given audit types requires it to be audited.
    /// </summary>
    public static class CompartmentAuditMatchChecker
    {
        /// <summary>
        /// A compartment is added at most once: the first matching audit wins and the remaining
        /// audits are skipped.
        /// </summary>
        public static List<WcfCompartment> GetCompartmentsNeedingAudit(List<WcfCompartment> compartments, List<WcfCompartmentEvent> compartmentEventData, List<ToolDisplay> tools, List<WcfAuditType> audits, ToolAuditMatchChecker toolMatchChecker)
        {
            // A kit matches if it matches itself or if any tool whose ParentToolID is the kit's Id
            // matches, checked recursively through nested kits.
            bool DoesToolOrKitMatch(ToolDisplay td) => toolMatchChecker.DoesToolMatchCurrentAuditType(td) || ((td?.IsKit ?? false) && tools.Any(kc => kc.ToolInfo.ParentToolID == td.Id && DoesToolOrKitMatch(kc)));

            List<WcfCompartment> compartmentsNeedingAudits = [];
            foreach (var compartment in compartments)
            {
                foreach (var audit in audits)
                {
                    // For access-only audits, a compartment with no event data is skipped for this
                    // audit, since there is no access to audit.
                    if (audit.Options?.OnlyIfAccessed ?? false)
                    {
                        var compartmentEvent = compartmentEventData.FirstOrDefault(ce => ce.CompartmentID == compartment.ID);
                        if (compartmentEvent?.EventData == null)
                        {
                            continue;
                        }
                        var eventsData = compartmentEvent.EventData;
                        // With no access events, DefaultIfEmpty yields the default timestamp, so
                        // any recorded audit of this type counts as newer.
                        var lastAccessTime = eventsData.Events.Where(e => ((LogActions)e.EventAction).IsAccessEvent()).Select(e => e.TimeStamp).DefaultIfEmpty().Max();
                        var lastAuditTime = eventsData.Events.Where(e => (e.EventAction == (int)LogActions.CompartmentAuditConfirmed || e.EventAction == (int)LogActions.CompartmentAuditException) && e.SecondaryId == audit.Id).Select(e => e.TimeStamp).DefaultIfEmpty().Max();
                        // A compartment audit of this type that is strictly later than the last access
                        // means nothing changed since; equal times still require an audit.
                        if (lastAuditTime > lastAccessTime)
                        {
                            continue;
                        }
                    }
                    //If audit doesn't involve only certain tools, then this compartment counts as one that needs to be audited
                    //This check also covers inventory compartments as they always need to be audited
                    if (audit.ToolType == AuditToolTypes.None)
                    {
                        compartmentsNeedingAudits.Add(compartment);
                        break; //Break out of ToolAudits forEach and move on to the next Compartment
                    }
                    if (compartment.ToolID.HasValue)
                    {
                        // A null tool is still passed on; the matcher treats it as matching only
                        // AllTools or Audit types.
                        var t = tools.FirstOrDefault(t => t.CompartmentInfo?.CompartmentNumber == compartment.CompartmentNumber);
                        // Must run before DoesToolOrKitMatch so the checker uses this audit's
                        // status and maintenance filters.
                        toolMatchChecker.SetAuditTypeForCheck(audit);
                        if (DoesToolOrKitMatch(t))
                        {
                            compartmentsNeedingAudits.Add(compartment);
                            break;
                        }
                    }
                }
            }
            return compartmentsNeedingAudits;
        }
    }
}
