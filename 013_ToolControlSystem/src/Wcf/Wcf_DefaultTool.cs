/*
 * Serializable data contract for a default tool: an id, part number, description, default master
 * id and issue behaviour. WcfNewToolMasterInfo is registered as a known type. A static extension
 * method looks up a default tool in a list by exact part number and issue behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [KnownType(typeof(WcfNewToolMasterInfo))]
    [DataContract]
    public class WcfDefaultTool : I_IdObject, ILoggable
    {
        /// <summary>
        /// Marked obsolete with error set to true, so any compiled call to this constructor is a
        /// build error. It is also private.
        /// </summary>
        [Obsolete("For serialization only", true)]
        WcfDefaultTool()
        { }

        /// <summary>
        /// Sets all five data members at once.
        /// </summary>
        public WcfDefaultTool(int id, string partNumber, string description, int masterIdDefault, IssueBehavior issueBehavior)
        {
            Id = id;
            PartNumber = partNumber;
            Description = description;
            MasterIdDefault = masterIdDefault;
            IssueBehavior = issueBehavior;
        }

        [DataMember] [ExcludeFromUpdateTest] public int Id { get; set; }
        [DataMember] public string PartNumber { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] [IsDbForeignKey] public int MasterIdDefault { get; set; }
        [DataMember] public IssueBehavior IssueBehavior { get; set; }
        
        /// <summary>
        /// Virtual, so derived types can override it to add their own fields.
        /// </summary>
        public virtual string LogInfo()
        {
            StringBuilder retInfo = new StringBuilder();
            retInfo.Append($"{nameof(Id)} = {Id}; ");
            retInfo.Append("PartNumber = " + PartNumber + "; ");
            retInfo.Append("Description = " + Description + "; ");
            retInfo.Append($"{nameof(MasterIdDefault)} = {MasterIdDefault}; ");
            retInfo.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");

            return retInfo.ToString();
        }
    }

    public static class WcfDefaultToolExtensions
    {
        /// <summary>
        /// Returns the first entry whose PartNumber equals partnumber exactly (ordinal,
        /// case-sensitive) and whose IssueBehavior matches, or null when none does. For example,
        /// two entries sharing a part number but with different behaviours resolve to the one
        /// matching issueBehavior.
        /// </summary>
        public static WcfDefaultTool GetByPartNumberIssueBehavior(this List<WcfDefaultTool> defaultTools,
            string partnumber, IssueBehavior issueBehavior)
        {
            return defaultTools.FirstOrDefault(dt => dt.PartNumber.Equals(partnumber) && dt.IssueBehavior == issueBehavior);
        }
    }
}
