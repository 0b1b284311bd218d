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
    /// A node of the location tree: a site, area, device, work location and so on.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLocation : ILoggable, IActiveScreenObject, I_IdObject
    {
        [DataMember] public int? ContactId { get; set; }
        [DataMember] public string CustomerId { get; set; }
        [DataMember] public bool Deactivated { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public LocationTypes LocationType { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string Tag { get; set; }
        [DataMember] public int? TemplateId { get; set; }

        public WcfLocation()
        {
        }

        public WcfLocation(LocationTypes locationType)
        {
            LocationType = locationType;
        }

        public string DisplayName => Name;

        /// <summary>
        /// The root of the location tree can be neither moved nor given another home.
        /// </summary>
        public bool IsProtectedLocation()
        {
            return Id == EventLog.EventLog.ROOT_LOCATION_ID;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ContactId)} = {ContactId}; ");
            sb.Append($"{nameof(CustomerId)} = {CustomerId}; ");
            sb.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(LocationType)} = {LocationType}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Notes)} = {Notes}; ");
            sb.Append($"{nameof(Tag)} = {Tag}; ");
            sb.Append($"{nameof(TemplateId)} = {TemplateId}; ");
            return sb.ToString();
        }
    }
}
