/*
 * Describes a badge scanner format setting. When both a config file timestamp and a formatting
 * flag are known, the format is Active and the timestamp is cut to whole seconds. Otherwise it is
 * inactive, with the minimum timestamp and formatting off. LogInfo reports the timestamp and flag
 * only for an active format.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfBadgeScannerFormat : ILoggable
    {
        public WcfBadgeScannerFormat(DateTime? configFileTimeStamp, bool? useStringFormatting)
        {
            // Both values must be present; a timestamp without a flag, or a flag without a
            // timestamp, falls to the inactive branch.
            if (configFileTimeStamp != null && useStringFormatting != null)
            {
                //trim the time stamp to save some bytes, don't need milliseconds
                this.ConfigFileTimeStamp = configFileTimeStamp.Value.TrimToSeconds();
                this.UseStringFormatting = useStringFormatting.Value;
                this.Active = true;
            }
            else
            {
                this.ConfigFileTimeStamp = DateTime.MinValue;
                this.UseStringFormatting = false;
                this.Active = false;
            }
        }

        private WcfBadgeScannerFormat()
        {
        }

        [DataMember]
        public DateTime ConfigFileTimeStamp { get; set; }

        [DataMember]
        public bool UseStringFormatting { get; set; }

        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Active { get; set; }

        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append($"{nameof(Active)} = {this.Active}; ");
            if (this.Active)
            {
                // Prints the time only to the minute, but also the raw ticks, so timestamps that
                // differ only in seconds can still be told apart.
                sb.Append($"{nameof(ConfigFileTimeStamp)} = {this.ConfigFileTimeStamp:MM/dd/yyyy hh:mm} (ticks: {this.ConfigFileTimeStamp.Ticks}); ");
                sb.Append($"{nameof(UseStringFormatting)} = {this.UseStringFormatting}; ");
            }

            return sb.ToString();
        }
    }
}
