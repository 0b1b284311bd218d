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
    /// A verification that an employee confirms when issuing or returning a tool.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfVerification : ILoggable, IScreenObject, I_IdObject
    {
        [DataMember] public WcfCustomText CustomText { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool DualUserVerify { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public bool ImageCapture { get; set; }
        [DataMember] public DateTime? ImageUpdated { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public VerificationOptions Options { get; set; }
        [DataMember] public DateTime? SoundUpdated { get; set; }

        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(CustomText)} = {CustomText?.LogInfo()}; ");
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(DualUserVerify)} = {DualUserVerify}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(ImageCapture)} = {ImageCapture}; ");
            sb.Append($"{nameof(ImageUpdated)} = {ImageUpdated}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Options)} = {Options}; ");
            sb.Append($"{nameof(SoundUpdated)} = {SoundUpdated}; ");
            return sb.ToString();
        }
    }
}
