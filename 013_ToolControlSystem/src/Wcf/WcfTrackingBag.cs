/*
 * Describes a tagged bag of tools in process as a WCF data contract that can also be returned from
 * a tag lookup. Compartment and NumberOfToolsInProcess are worked out from ToolsInProcess on each
 * read. They carry no DataMember, so the data contract does not include them.
 */
using System;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfTrackingBag : ILoggable, ITagLookupResult
    {

        /// <summary>
        /// For serialization
        /// </summary>
        private WcfTrackingBag()
        {

        }

        /// <summary>
        /// Public construction always needs an id; the parameterless constructor is private.
        /// </summary>
        public WcfTrackingBag(int id)
        {
            Id = id;
        }
        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Tag { get; set; }

        [ExcludeFromUpdateTest]
        public string Compartment
        {
            get {
                // A null list gives an empty string. A null compartment leaves a blank slot, so
                // compartments 3, null and 5 give "3, , 5".
                return string.Join(", ", ToolsInProcess?.Select(tip => tip.Compartment) ?? new List<int?>(0));
            }
        }

        [DataMember]
        public List<WcfToolInProcess> ToolsInProcess { get; set; }


        /// <summary>
        /// Gives 0 when ToolsInProcess is null rather than throwing.
        /// </summary>
        [ExcludeFromUpdateTest]
        public int NumberOfToolsInProcess { get => ToolsInProcess?.Count() ?? 0; }

        #region ILoggable

        public string LogInfo()
        {
            StringBuilder logInfoBuilder = new StringBuilder();
            logInfoBuilder.AppendLine($"{nameof(Id)} = {Id}");
            logInfoBuilder.AppendLine("Tag = " + Tag);
            // For a null list the lifted comparison null > 0 is false, so null and empty lists
            // both log "ToolsInProcess: EMPTY".
            if (ToolsInProcess?.Count() > 0)
                foreach (WcfToolInProcess toolInProcess in ToolsInProcess)
                    logInfoBuilder.AppendLine("ToolsInProcess: " + toolInProcess.LogInfo());
            else
                logInfoBuilder.AppendLine("ToolsInProcess: EMPTY");

            return logInfoBuilder.ToString();
        }

        #endregion // ILoggable
    }
}
