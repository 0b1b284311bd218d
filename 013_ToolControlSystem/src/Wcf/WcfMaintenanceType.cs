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
    /// A kind of tool maintenance, named by its custom text.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfMaintenanceType : ILoggable, IScreenObject, I_IdObject
    {
        [DataMember] public WcfCustomText CustomText { get; set; }
        [DataMember] public bool Delete { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }

        public string DisplayName => CustomText?.ToString();

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(CustomText)} = {CustomText?.LogInfo()}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            return sb.ToString();
        }
    }
}
