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
    /// A file server a location keeps its files on.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLocalFileServer : ILoggable, I_IdObject
    {
        [DataMember] public bool Delete { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string ServerPath { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Notes)} = {Notes}; ");
            sb.Append($"{nameof(ServerPath)} = {ServerPath}; ");
            return sb.ToString();
        }
    }
}
