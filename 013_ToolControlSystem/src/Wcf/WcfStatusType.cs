using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A tool status type with its texts, behavior and the devices it applies to.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfStatusType : ILoggable, IScreenObject, I_IdObject
    {
        [DataMember] public WcfCustomText AbbrevText { get; set; }
        [DataMember] public int AndonCustomBehavior { get; set; }
        [DataMember] public StatusTypeAndonCustomBehaviors AndonLightBehavior { get; set; }
        [DataMember] public string Background { get; set; }
        [DataMember] public StatusTypeBehaviors Behavior { get; set; }
        [DataMember] public bool BlockSetPresent { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public StatusTypeSupportedDevices IssueLockOut { get; set; }
        [DataMember] public WcfCustomText NameText { get; set; }
        [DataMember] public bool Protected { get; set; }
        [DataMember] public bool ReturnClearPrompt { get; set; }
        [DataMember] public StatusTypeSupportedDevices SupportedDevices { get; set; }
        [DataMember] public bool SuppressCustomBehavior { get; set; }
        [DataMember] public bool UndefinedState { get; set; }

        public string DisplayName => NameText?.ToString();

        /// <summary>
        /// Only the protected (built-in) status types may carry the managed out-of-box behavior.
        /// </summary>
        public bool AllowsManagedOutOfBoxBehavior()
        {
            return Protected;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(AbbrevText)} = {AbbrevText?.LogInfo()}; ");
            sb.Append($"{nameof(AndonCustomBehavior)} = {AndonCustomBehavior}; ");
            sb.Append($"{nameof(AndonLightBehavior)} = {AndonLightBehavior}; ");
            sb.Append($"{nameof(Background)} = {Background}; ");
            sb.Append($"{nameof(Behavior)} = {Behavior}; ");
            sb.Append($"{nameof(BlockSetPresent)} = {BlockSetPresent}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(IssueLockOut)} = {IssueLockOut}; ");
            sb.Append($"{nameof(NameText)} = {NameText?.LogInfo()}; ");
            sb.Append($"{nameof(Protected)} = {Protected}; ");
            sb.Append($"{nameof(ReturnClearPrompt)} = {ReturnClearPrompt}; ");
            sb.Append($"{nameof(SupportedDevices)} = {SupportedDevices}; ");
            sb.Append($"{nameof(SuppressCustomBehavior)} = {SuppressCustomBehavior}; ");
            sb.Append($"{nameof(UndefinedState)} = {UndefinedState}; ");
            return sb.ToString();
        }
    }
}
