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
    public class WcfLocation : Common.NotifyPropertyChangedBase, ILoggable, IActiveScreenObject, I_IdObject
    {
        private int? mContactId;
        [DataMember] public int? ContactId
        {
            get { return mContactId; }
            set { mContactId = value; OnPropertyChanged(nameof(ContactId)); }
        }
        private string mCustomerId;
        [DataMember] public string CustomerId
        {
            get { return mCustomerId; }
            set { mCustomerId = value; OnPropertyChanged(nameof(CustomerId)); }
        }
        private bool mDeactivated;
        [DataMember] public bool Deactivated
        {
            get { return mDeactivated; }
            set { mDeactivated = value; OnPropertyChanged(nameof(Deactivated)); }
        }
        private int mId;
        [ExcludeFromUpdateTest]
        [DataMember] public int Id
        {
            get { return mId; }
            set { mId = value; OnPropertyChanged(nameof(Id)); }
        }
        private LocationTypes mLocationType;
        [DataMember] public LocationTypes LocationType
        {
            get { return mLocationType; }
            set { mLocationType = value; OnPropertyChanged(nameof(LocationType)); }
        }
        private string mName;
        [DataMember] public string Name
        {
            get { return mName; }
            set { mName = value; OnPropertyChanged(nameof(Name)); }
        }
        private string mNotes;
        [DataMember] public string Notes
        {
            get { return mNotes; }
            set { mNotes = value; OnPropertyChanged(nameof(Notes)); }
        }
        private string mTag;
        [DataMember] public string Tag
        {
            get { return mTag; }
            set { mTag = value; OnPropertyChanged(nameof(Tag)); }
        }
        private int? mTemplateId;
        [DataMember] public int? TemplateId
        {
            get { return mTemplateId; }
            set { mTemplateId = value; OnPropertyChanged(nameof(TemplateId)); }
        }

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
