/*
 * Wraps an audit type for on-screen selection, copying its Id and Name and keeping the type itself
 * for later ordering queries.
 */
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Audit
{
    public class AuditScreenObject : IScreenObject
    {
        public string DisplayName { get; private set; }
        public int Id { get; private set; }
        public WcfAuditType AuditType { get; private set; }
        /// <summary>
        /// Starts empty and can be replaced by callers.
        /// </summary>
        public List<WcfEventLog> Eventlogs { get; set; }

        public AuditScreenObject(WcfAuditType audit)
        {
            Id = audit.Id;
            DisplayName = audit.Name;
            AuditType = audit;
            Eventlogs = new List<WcfEventLog>();
        }
    }
}
