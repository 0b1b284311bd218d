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
    /// A pocket of a pallet and the tool pocket it holds.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPallet : ILoggable
    {
        [DataMember] public int LocationID { get; set; }
        [DataMember] public int PalletPocketID { get; set; }
        [DataMember] public int ToolPocketID { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(LocationID)} = {LocationID}; ");
            sb.Append($"{nameof(PalletPocketID)} = {PalletPocketID}; ");
            sb.Append($"{nameof(ToolPocketID)} = {ToolPocketID}; ");
            return sb.ToString();
        }
    }
}
