/*
 * Describes a measurement unit as a WCF data contract, with an id, a delete flag, its display text
 * held in a WcfCustomText, and whether decimal amounts are allowed. DisplayName and LogInfo both
 * read CustomText.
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
using System.ComponentModel;
using Newtonsoft.Json.Converters;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfUnit : ILoggable, IScreenObject, I_IdObject
    {
        //The objId
        [ExcludeFromUpdateTest, DataMember]
        public int Id { get; set; }

        [ExcludeFromUpdateTest, DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        [DataMember]
        public bool AllowDecimals { get; set; }

        #region IScreenObject
        /// <summary>
        /// CustomText must be set before DisplayName is read, because this calls ToString on it
        /// directly, while LogInfo skips CustomText when it is null.
        /// </summary>
        public string DisplayName { get => CustomText.ToString(); }
        #endregion // IScreenObject

        #region ILoggable

        public string LogInfo()
        {
            StringBuilder logInfoBuilder = new StringBuilder();
            // Every field is written on one line separated by "; ", and CustomText is added last,
            // only when present.
            logInfoBuilder.Append($"{nameof(Id)} = {Id}; ");
            logInfoBuilder.Append($"{nameof(Delete)} = {Delete}; ");
            logInfoBuilder.Append($"{nameof(AllowDecimals)} = {AllowDecimals}; ");
            if (CustomText != null)
                logInfoBuilder.Append("CustomText = " + CustomText.LogInfo() + "; ");

            return logInfoBuilder.ToString();
        }

        #endregion // ILoggable
    }
}
