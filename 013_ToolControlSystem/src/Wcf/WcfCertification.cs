/*
 * Holds a certification record for transfer over WCF and for display on screen: its id, its custom
 * text and whether a PIN is required. Only Delete raises a property-change notification, and only
 * when its value actually changes. The other properties are plain auto-properties.
 */
using Common;
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

using Log = Common.Log; // making my job easier.

namespace ToolControlSystem.Wcf
{
    #region Classes that represent records from the database
    [Serializable]
    [DataContract]
    public class WcfCertification : NotifyPropertyChangedBase, ILoggable, IScreenObject, I_IdObject
    {
        private bool mDelete;

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete
        {
            get => mDelete;
            set
            {
                // The notification is skipped when the same value is assigned again.
                if (mDelete != value)
                {
                    mDelete = value;
                    OnPropertyChanged(nameof(Delete));
                }
            }
        }
        [DataMember]
        public WcfCustomText CustomText { get; set; }
        [DataMember]
        public bool PinRequired { get; set; }

        /// <summary>
        /// The display name comes straight from CustomText's ToString.
        /// </summary>
        public string DisplayName => CustomText.ToString();

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            // CustomText is left out of the log when it is null.
            if (CustomText != null) sb.Append($"CustomText = " + CustomText.LogInfo() + "; ");
            sb.Append($"{nameof(PinRequired)} = {PinRequired}; ");

            return sb.ToString();
        }
    }
    #endregion
}
