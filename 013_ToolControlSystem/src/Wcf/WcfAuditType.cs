/*
 * Holds an audit type for transport: its name, confirmation mode, tool type, dual-user and
 * assume-confirm flags, optional custom text, and audit options carried as a JSON string. Setters
 * raise property-change notifications. The options travel only as OptionsSerialized and are turned
 * into an AuditOptions object the first time Options is read, then cached. CanAssumeConfirm and
 * IsIndividualToolConfirmation derive per-device behaviour from ConfirmationType and ToolType and
 * throw for device types they do not handle. LogInfo flattens the fields into one
 * semicolon-separated string.
 */
using Common;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable()]
    [DataContract()]
    public class WcfAuditType : NotifyPropertyChangedBase, ILoggable, IScreenObject, I_IdObject
    {
        private string mName;
        private WcfCustomText mCustomText;
        private AuditConfirmationTypes mConfirmationType;
        private bool mDualUser;
        private bool mAssumeConfirm;
        private AuditToolTypes mToolType;
        /// <summary>
        /// The cached options object is excluded from binary serialization and carries no
        /// DataMember, so after deserialization it is null and Options rebuilds it from
        /// OptionsSerialized.
        /// </summary>
        [NonSerialized]
        private AuditOptions mOptions;

        /// <summary>
        /// Leaves every field at its default, including a null OptionsSerialized, which Options
        /// treats as default AuditOptions(false).
        /// </summary>
        protected WcfAuditType() { }

        public WcfAuditType(int id, string name, AuditConfirmationTypes confirmationType, AuditToolTypes toolType, bool dualUser, bool assumeConfirm, WcfCustomText customText, string optionsSerialized)
        {
            this.Id = id;
            mName = name;
            mConfirmationType = confirmationType;
            mToolType = toolType;
            mDualUser = dualUser;
            mAssumeConfirm = assumeConfirm;
            mCustomText = customText;

            // Null or empty input is replaced by serialized default options, so this constructor
            // never leaves OptionsSerialized null or empty; whitespace-only text is kept as given.
            if (string.IsNullOrEmpty(optionsSerialized))
                OptionsSerialized = JsonConvert.SerializeObject(new AuditOptions(false));
            else
                OptionsSerialized = optionsSerialized;
        }

        /// <summary>
        /// A null options object is replaced by default AuditOptions(false) before serializing, and
        /// the resulting JSON goes through the string constructor.
        /// </summary>
        public WcfAuditType(int id, string name, AuditConfirmationTypes confirmationType, AuditToolTypes toolType, bool dualUser, bool assumeConfirm, WcfCustomText customText, AuditOptions options)
            : this(id, name, confirmationType, toolType, dualUser, assumeConfirm, customText, JsonConvert.SerializeObject(options ?? new AuditOptions(false))) { }

        /// <summary>
        /// Only Id is set; every other field keeps its default.
        /// </summary>
        public WcfAuditType(int id) { this.Id = id; }

        #region Public Properties

        [ExcludeFromUpdateTest()]
        [DataMember()]
        public int Id { get; set; }

        [DataMember()]
        public string Name
        {
            get { return mName; }
            set
            {
                // Name, DualUser and AssumeConfirm notify only when the value actually changes.
                if (mName != value)
                {
                    mName = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [DataMember()]
        public WcfCustomText CustomText
        {
            get { return mCustomText; }
            // Unlike Name, this setter notifies on every assignment, even when the value is
            // unchanged; ConfirmationType and ToolType behave the same way.
            set 
            { 
                mCustomText = value;
                OnPropertyChanged("CustomText");
            }
        }

        [DataMember()]
        public AuditConfirmationTypes ConfirmationType
        {
            get { return mConfirmationType; }
            set
            {
                mConfirmationType = value;
                OnPropertyChanged("ConfirmationType");
            }
        }

        [DataMember()]
        public bool DualUser
        {
            get { return mDualUser; }
            set
            {
                if (mDualUser != value)
                {
                    mDualUser = value;
                    OnPropertyChanged("DualUser");
                }
            }
        }

        [DataMember()]
        public bool AssumeConfirm
        {
            get { return mAssumeConfirm; }
            set
            {
                if (mAssumeConfirm != value)
                {
                    mAssumeConfirm = value;
                    OnPropertyChanged("AssumeConfirm");
                }
            }
        }

        /// <summary>
        /// Returns whether assumed confirm is currently active.
        /// </summary>
        /// <param name="deviceType">The type of device.</param>
        public bool AssumeConfirmActive(LocationTypes deviceType)
        {
            // Both conditions must hold: with AssumeConfirm true on an RfidCabinet the result is
            // still false, because CanAssumeConfirm returns false there.
            return AssumeConfirm && CanAssumeConfirm(deviceType);
        }

        /// <summary>
        /// Returns whether or not a device would allow a user to assume confirmation for all items.
        /// </summary>
        /// <param name="deviceType">The type of device.</param>
        public bool CanAssumeConfirm(LocationTypes deviceType)
        {
            switch (deviceType)
            {
                case LocationTypes.OpticalToolBox:
                    // On an optical tool box, assuming confirmation is allowed when no tool type
                    // is set, whatever the confirmation type, or when the confirmation type
                    // includes the Drawer flag.
                    return ToolType == AuditToolTypes.None || ConfirmationType.HasFlag(AuditConfirmationTypes.Drawer);
                case LocationTypes.LockerHub: 
                case LocationTypes.RotaryTambour: 
                    // Locker hubs and rotary tambours allow it unless grouped confirmation is
                    // among the flags.
                    return !ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubGroupedConfirm);  
                case LocationTypes.RfidCabinet:
                    return false;
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                    // These location types are rejected outright, so callers must not pass them.
                    // Any enum value not listed falls to the default and throws
                    // NotImplementedException.
                    throw new NotSupportedException(deviceType.ToString());
                default:
                    throw new NotImplementedException(deviceType.ToString());
            }
        }

        /// <summary>
        /// Returns whether audits would require user confirmation of each individual tool.
        /// </summary>
        /// <param name="deviceType">The type of device.</param>
        public bool IsIndividualToolConfirmation(LocationTypes deviceType)
        {
            switch(deviceType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                    // This uses equality, not HasFlag: a ConfirmationType combining Tool with
                    // another flag yields false.
                    return ToolType != AuditToolTypes.None && ConfirmationType == AuditConfirmationTypes.Tool;
                case LocationTypes.LockerHub: 
                case LocationTypes.RotaryTambour:
                    // Same test as CanAssumeConfirm for these devices, so the two methods always
                    // agree here.
                    return !ConfirmationType.HasFlag(AuditConfirmationTypes.LockerHubGroupedConfirm);
                case LocationTypes.OrgLocation:
                case LocationTypes.WorkLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.Portal:
                case LocationTypes.KeylessEntry:
                    throw new NotSupportedException(deviceType.ToString());
                default:
                    throw new NotImplementedException(deviceType.ToString());
            }
        }

        [DataMember()]
        public AuditToolTypes ToolType
        {
            get { return mToolType; }
            set
            {
                mToolType = value;
                OnPropertyChanged("ToolType");
                // CanAssumeConfirm depends on ToolType, so bound views are also told to re-read
                // it.
                OnPropertyChanged("CanAssumeConfirm");
            }
        }

        [DataMember()]
        [ExcludeFromStringCleanup()]
        public string OptionsSerialized { get; set; }

        public static AuditOptions DeserializeOptions(string serialized)
        {
            // Malformed JSON makes Json.NET throw, and the exception reaches the caller, including
            // through Options.
            return JsonConvert.DeserializeObject<AuditOptions>(serialized);
        }

        [ExcludeFromUpdateTest()]
        [ExcludeFromMatchTest()]
        public AuditOptions Options
        {
            get
            {
                // Once built, the cached object is returned on every later read and is not rebuilt
                // when OptionsSerialized changes.
                if (mOptions == null)
                {
                    // Null, empty or whitespace-only text yields default options instead of a
                    // deserialization attempt.
                    if (string.IsNullOrWhiteSpace(OptionsSerialized))
                        mOptions = new AuditOptions(false);
                    else
                        mOptions = DeserializeOptions(OptionsSerialized);
                }
                return mOptions;
            }
        }

        #endregion

        #region IScreenObject Members

        /// <summary>
        /// Screens show the audit type under its Name.
        /// </summary>
        public string DisplayName
        {
            get { return Name; }
        }

        #endregion
        
        #region ILoggable Members

        public string LogInfo()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Id = " + Id + "; ");
            builder.Append("Name = " + Name + "; ");
            // CustomText is the only field left out of the log, and only when it is null; each
            // other field is always appended, for example "Id = 5; Name = Daily; …".
            if (CustomText != null)
                builder.Append("CustomText = " + CustomText.LogInfo() + "; ");
            builder.Append("ConfirmationType = " + ConfirmationType + "; ");
            builder.Append("ToolType = " + ToolType + "; ");
            builder.Append("DualUser = " + DualUser + "; ");
            builder.Append("AssumeConfirm = " + AssumeConfirm + "; ");
            // The raw JSON is logged, not the cached Options object, so the log shows what would
            // be sent.
            builder.Append("OptionsSerialized = " + OptionsSerialized + "; ");
            return builder.ToString();
        }

        #endregion
    }
}
