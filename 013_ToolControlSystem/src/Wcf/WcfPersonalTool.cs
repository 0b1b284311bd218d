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
    /// A tool owned by an employee rather than by the company.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPersonalTool : Common.NotifyPropertyChangedBase, ILoggable, I_IdObject
    {
        private string mDescription;
        [DataMember] public string Description
        {
            get { return mDescription; }
            set { mDescription = value; OnPropertyChanged(nameof(Description)); }
        }
        private int mId;
        [ExcludeFromUpdateTest]
        [DataMember] public int Id
        {
            get { return mId; }
            set { mId = value; OnPropertyChanged(nameof(Id)); }
        }
        private string mNotes;
        [DataMember] public string Notes
        {
            get { return mNotes; }
            set { mNotes = value; OnPropertyChanged(nameof(Notes)); }
        }
        private string mOwnerDisplayName;
        [DataMember] public string OwnerDisplayName
        {
            get { return mOwnerDisplayName; }
            set { mOwnerDisplayName = value; OnPropertyChanged(nameof(OwnerDisplayName)); }
        }
        private int mOwnerId;
        [DataMember] public int OwnerId
        {
            get { return mOwnerId; }
            set { mOwnerId = value; OnPropertyChanged(nameof(OwnerId)); }
        }
        private string mPartNumber;
        [DataMember] public string PartNumber
        {
            get { return mPartNumber; }
            set { mPartNumber = value; OnPropertyChanged(nameof(PartNumber)); }
        }
        private ulong mStatusFlags;
        [DataMember] public ulong StatusFlags
        {
            get { return mStatusFlags; }
            set { mStatusFlags = value; OnPropertyChanged(nameof(StatusFlags)); }
        }

        /// <summary>
        /// The statuses whose bits are set in StatusFlags (bit n is the ToolStatuses value n).
        /// </summary>
        public IEnumerable<ToolStatuses> Statuses =>
            Enum.GetValues(typeof(ToolStatuses)).Cast<ToolStatuses>()
                .Where(s => (int)s >= 0 && (int)s < 64 && (StatusFlags & (1UL << (int)s)) != 0);

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Notes)} = {Notes}; ");
            sb.Append($"{nameof(OwnerDisplayName)} = {OwnerDisplayName}; ");
            sb.Append($"{nameof(OwnerId)} = {OwnerId}; ");
            sb.Append($"{nameof(PartNumber)} = {PartNumber}; ");
            sb.Append($"{nameof(StatusFlags)} = {StatusFlags}; ");
            return sb.ToString();
        }
    }
}
