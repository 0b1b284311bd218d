/*
 * Holds a serializable group record (id, active flag, name and home location), formats its fields
 * into a log line, and offers a jump link when it is the only selected object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    [Serializable]
    public class WcfGroup : Common.NotifyPropertyChangedBase, ILoggable, IActiveScreenObject, IScreenObject, I_IdObject, IActiveObject, IHotLinkListProvider
    {
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public bool Deactivated { get; set; }

        private string mName;
        [DataMember] public string Name
        {
            get { return mName; }
            // Only Name and HomeLocationId raise change notifications; setting Id or Deactivated
            // raises none.
            set { mName = value; OnPropertyChanged("Name"); }
        }

        private int mHomeLocationId;
        [DataMember][IsDbForeignKey] public int HomeLocationId
        {
            get { return mHomeLocationId; }
            set { mHomeLocationId = value; OnPropertyChanged("HomeLocationId"); }
        }

        public string DisplayName => Name;

        /// <summary>
        /// Writes "Key = value; " pairs in a fixed order. For example, Id 5, active, Name "Lathe"
        /// and location 0 give "Id = 5; Deactivated = False; Name = Lathe; HomeLocationId = 0; ".
        /// </summary>
        public string LogInfo()
        {
            StringBuilder InfoString = new StringBuilder();
            InfoString.Append(string.Format("{0} = {1}; ", "Id", Id));
            InfoString.Append(string.Format("{0} = {1}; ", "Deactivated", Deactivated));
            InfoString.Append("Name = " + Name + "; ");
            InfoString.Append(string.Format("{0} = {1}; ", "HomeLocationId", HomeLocationId));
            return InfoString.ToString();
        }

        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var options = new List<HotLinkOption>();
            // A multiple selection gets an empty list rather than null. A single selection gets
            // one jump link carrying this group's Id and HomeLocationId.
            if(isSingleSelection)
            {
                options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Group, this.Id, this.HomeLocationId));
            }
            return options;
        }
    }
}
