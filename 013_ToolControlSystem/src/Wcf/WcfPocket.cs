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
    /// A trained pocket of a drawer: the region of the foam a master tool sits in.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPocket : ILoggable
    {
        [DataMember] public int Drawer { get; set; }
        [DataMember] public string FoamFilePartNumber { get; set; }
        [DataMember] public int? FoamFileSNumber { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int ID { get; set; }
        [DataMember] public int LocationID { get; set; }
        [DataMember] public int MasterToolID { get; set; }
        [DataMember] public int ROIID { get; set; }
        [DataMember] public int? Tolerance { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Drawer)} = {Drawer}; ");
            sb.Append($"{nameof(FoamFilePartNumber)} = {FoamFilePartNumber}; ");
            sb.Append($"{nameof(FoamFileSNumber)} = {FoamFileSNumber}; ");
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(LocationID)} = {LocationID}; ");
            sb.Append($"{nameof(MasterToolID)} = {MasterToolID}; ");
            sb.Append($"{nameof(ROIID)} = {ROIID}; ");
            sb.Append($"{nameof(Tolerance)} = {Tolerance}; ");
            return sb.ToString();
        }
    }
}
