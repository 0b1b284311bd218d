/*
 * Holds per-location settings as a data contract, plus a nested options object that travels only
 * as a JSON string. Options is parsed lazily from OptionsSerialized and cached, so the string is
 * the stored form and the object is a view of it. Edits to that object reach the wire only when a
 * caller passes it to SerializeOptions and assigns the result back. GetDefault fills in every
 * setting, while the parameterless constructor leaves most members at their type defaults. The
 * reboot schedule is a single minute count from Sunday 00:00, and two static helpers convert it to
 * and from a day index and a time of day.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using Newtonsoft.Json;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfConfig : ILoggable
    {
        /// <summary>
        /// Cache behind Options. It is excluded from binary serialization, so a deserialized
        /// instance starts with null here and rebuilds the object from OptionsSerialized on first
        /// read.
        /// </summary>
        [NonSerialized]
        ConfigOptions mOptions;

        [ExcludeFromUpdateTest]
        [DataMember]
        public int LocationId { get; set; }
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// JSON text of ConfigOptions. This property, not Options, carries DataMember, so it is the
        /// only form of the options that crosses the service boundary.
        /// </summary>
        [IsDbNullable]
        [DataMember]
        [ExcludeFromStringCleanup]
        public string OptionsSerialized { get; set; }
        /// <summary>
        /// Built on the first read and reused after that. An empty or whitespace string yields a
        /// fresh ConfigOptions, and anything else is parsed as JSON. Because of the cache,
        /// assigning OptionsSerialized after the first read does not change what this returns on
        /// the same instance.
        /// </summary>
        [ExcludeFromUpdateTest]
        [ExcludeFromMatchTest]
        public ConfigOptions Options { get
            {
                if (mOptions == null)
                {
                    if (String.IsNullOrWhiteSpace(OptionsSerialized))
                    {
                        mOptions = new ConfigOptions();
                    }
                    else
                    {
                        mOptions = DeserializeOptions(OptionsSerialized);
                    }
                }

                return mOptions;
            }
        }

        public static ConfigOptions DeserializeOptions(string serialized)
        {
            // Uses Json.NET default settings, so malformed JSON makes JsonConvert throw rather
            // than return default options.
            return JsonConvert.DeserializeObject<ConfigOptions>(serialized);
        }

        public static string SerializeOptions(ConfigOptions options)
        {
            return JsonConvert.SerializeObject(options);
        }


        [IsDbNullable]
        [DataMember]
        public int? LocalFileServerId { get; set; }
        [DataMember]
        public bool ArchiveImageOpenSaved { get; set; }
        [DataMember]
        public bool ArchiveImageCloseSaved { get; set; }
        [DataMember]
        public bool ReturnOthersToolPrompt { get; set; }
        [DataMember]
        public int InactivityTimeoutSeconds { get; set; }
        [DataMember]
        public int KeylessEntryInactivityTimeoutSeconds { get; set; }
        [DataMember]
        public int DrawerOpenTimeoutSeconds { get; set; }
        [DataMember]
        public int CribSessionTimeoutSeconds { get; set; }
        [DataMember]
        public int AdminSessionTimeoutSeconds { get; set; }
        [DataMember]
        public int PortalSessionTimeoutSeconds { get; set; }
        [DataMember]
        public bool LockAtDrawerOpenTimeout { get; set; }
        [DataMember]
        public bool CompleteDrawerOpenForce { get; set; }
        [DataMember]
        public Languages Language { get; set; }
        [DataMember]
        public bool WorkOrderEntryEnabled { get; set; }
        [DataMember]
        public bool ZoomIdEnabled { get; set; }
        [DataMember]
        public TambourImageModes TambourImage { get; set; }
        /// <summary>
        /// Sixty minutes past the start of Sunday, which RebootMinutesToDayTime turns into day 0 at
        /// 01:00.
        /// </summary>
        public const int RebootDayTimeMinutesDefault = 60;
        [DataMember] public int? RebootDayTimeMinutes { get; set; }       // Minutes since the previous Sunday.
        /// <summary>
        /// Splits the minute count into whole days and the remainder within the day. For example,
        /// 3690 gives 3690 / 1440 = 2, which is Tuesday when Sunday is 0, and 3690 % 1440 = 810
        /// minutes, which is 13:30. A null count yields a null day and midnight.
        /// </summary>
        public static (int? dayOfWeek, TimeSpan timeOfDay) RebootMinutesToDayTime(int? rebootDayTimeMinutes)
        {
            if (rebootDayTimeMinutes != null)
            {
                int dayOfWeek = rebootDayTimeMinutes.Value / (24 * 60);
                // A count of a week or more is forced to day 0 while the time still comes from the
                // remainder. For example, 10080 computes day 7, which becomes day 0 at 00:00.
                if (dayOfWeek < 0 || dayOfWeek > 6) dayOfWeek = 0;
                TimeSpan timeOfDay = new TimeSpan(0, rebootDayTimeMinutes.Value % (24 * 60), 0);
                return (dayOfWeek, timeOfDay);
            }
            else
            {
                return (null, new TimeSpan(0, 0, 0));
            }
        }
        /// <param name="dayOfWeek">Sunday = 0; Saturday = 6.</param>
        /// <returns>Minutes since the previous Sunday.</returns>
        public static int? RebootDayTimeToMinutes(int? dayOfWeek, TimeSpan timeOfDay)
        {
            // Inverse of RebootMinutesToDayTime: day 2 at 13:30 gives 810 + 2 * 1440 = 3690. The
            // int cast drops any seconds in timeOfDay, and a null or out-of-range day yields null
            // instead of a count.
            return dayOfWeek is >= 0 and <= 6 ? (int)timeOfDay.TotalMinutes + (dayOfWeek * 24 * 60) : null;
        }

        [DataMember]
        public bool VerifyRequires2ndBadge { get; set; }
        /// <summary>
        /// GetDefault sets the same 75 again, so both ways of building an instance agree on this
        /// value.
        /// </summary>
        [DataMember]
        public int ArchiveImageQuality { get; set; } = 75;
        [DataMember]
        public int LogOutAlertWarning { get; set; }
        [DataMember]
        public AudioAlertLevel AudioAlertLevel { get; set; }
        [DataMember]
        public bool RequireEmployeeSignature { get; set; }
        [DataMember]
        public IssuedToolLockOutMode IssuedToolLockOut { get; set; }
        [DataMember]
        public bool CompleteCribSessionOnBadgeScan { get; set; }
        [DataMember]
        public bool RequireKitLocationInspection { get; set; }
        [DataMember]
        public WorkLocationPromptOptions WorkLocationPromptOptions { get; set; }
        [DataMember]
        public bool ToolCribNoAttendantSessions { get; set; } = false;
        [DataMember]
        public bool LockerHubAllowMultiSelectReturn { get; set; } = false;
        [DataMember]
        public ToolScanActionOptions ToolScanActions { get; set; }
        [DataMember]
        public ToolConfirmOptions ToolConfirms { get; set; }
        [DataMember]
        public WorkOrderUiOptions WorkOrderUiOption { get; set; }

        /// <summary>
        /// Leaves members at their type defaults, for example RebootDayTimeMinutes null and
        /// ZoomIdEnabled false. These differ from the values GetDefault assigns.
        /// </summary>
        public WcfConfig()
        {

        }

        /// <summary>
        /// Assigns every setting explicitly, so the result does not depend on property
        /// initializers. locationId is -1 when no location is given, and the null OptionsSerialized
        /// makes Options produce an empty ConfigOptions on first read. Delete is not assigned and
        /// stays false.
        /// </summary>
        public static WcfConfig GetDefault(int locationId = -1)
        {
            WcfConfig wcfConfig = new WcfConfig();
            wcfConfig.LocationId = locationId;
            wcfConfig.OptionsSerialized = null;
            wcfConfig.ArchiveImageCloseSaved = true;
            wcfConfig.ArchiveImageOpenSaved = true;
            wcfConfig.ArchiveImageQuality = 75;
            wcfConfig.AudioAlertLevel = AudioAlertLevel.SinglePlay;
            wcfConfig.CompleteDrawerOpenForce = false;
            wcfConfig.DrawerOpenTimeoutSeconds = 0;
            wcfConfig.InactivityTimeoutSeconds = 0;
            wcfConfig.CribSessionTimeoutSeconds = 0;
            wcfConfig.AdminSessionTimeoutSeconds = 0;
            wcfConfig.PortalSessionTimeoutSeconds = 0;
            wcfConfig.Language = Languages.English;
            wcfConfig.LocalFileServerId = null;
            wcfConfig.LockAtDrawerOpenTimeout = false;
            wcfConfig.LogOutAlertWarning = 0;
            wcfConfig.RequireEmployeeSignature = false;
            wcfConfig.ReturnOthersToolPrompt = false;
            wcfConfig.VerifyRequires2ndBadge = false;
            wcfConfig.WorkOrderEntryEnabled = false;
            wcfConfig.IssuedToolLockOut = IssuedToolLockOutMode.Off;
            wcfConfig.CompleteCribSessionOnBadgeScan = false;
            wcfConfig.RequireKitLocationInspection = false;
            wcfConfig.WorkLocationPromptOptions = WorkLocationPromptOptions.WhenAssigned;
            wcfConfig.ToolCribNoAttendantSessions = false;
            wcfConfig.LockerHubAllowMultiSelectReturn = false;
            wcfConfig.ToolScanActions = ToolScanActionOptions.None;
            wcfConfig.ToolConfirms = ToolConfirmOptions.None;
            wcfConfig.RebootDayTimeMinutes = RebootDayTimeMinutesDefault;   // As Sunday 01:00 am.
            wcfConfig.WorkOrderUiOption = WorkOrderUiOptions.ScanProgressBar;
            wcfConfig.ZoomIdEnabled = true;
            wcfConfig.TambourImage = TambourImageModes.Default;
            wcfConfig.KeylessEntryInactivityTimeoutSeconds = 0;
            return wcfConfig;
        }

        /// <summary>
        /// Combines the two archive flags into one flags value. Both true gives Open | Close, only
        /// ArchiveImageCloseSaved gives Close, and neither leaves Neither.
        /// </summary>
        public ImageStorageOptions GetImageStorageOptions()
        {
            ImageStorageOptions options = ImageStorageOptions.Neither;
            if (ArchiveImageOpenSaved)
                options |= ImageStorageOptions.Open;
            if (ArchiveImageCloseSaved)
                options |= ImageStorageOptions.Close;
            return options;
        }

        /// <summary>
        /// Builds a single string of "name = value; " pairs for logging. LocalFileServerId appears
        /// only when it has a value. OptionsSerialized is concatenated raw, so a null string prints
        /// as nothing after the equals sign.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"inherits from {nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            if (LocalFileServerId != null)
                sb.Append($"{nameof(LocalFileServerId)} = {LocalFileServerId.Value}; ");
            sb.Append($"{nameof(ArchiveImageOpenSaved)} = {ArchiveImageOpenSaved}; ");
            sb.Append($"{nameof(ArchiveImageCloseSaved)} = {ArchiveImageCloseSaved}; ");
            sb.Append($"{nameof(ReturnOthersToolPrompt)} = {ReturnOthersToolPrompt}; ");
            sb.Append($"{nameof(InactivityTimeoutSeconds)} = {InactivityTimeoutSeconds}; ");
            sb.Append($"{nameof(DrawerOpenTimeoutSeconds)} = {DrawerOpenTimeoutSeconds}; ");
            sb.Append($"{nameof(CribSessionTimeoutSeconds)} = {CribSessionTimeoutSeconds}; ");
            sb.Append($"{nameof(AdminSessionTimeoutSeconds)} = {AdminSessionTimeoutSeconds}; ");
            sb.Append($"{nameof(PortalSessionTimeoutSeconds)} = {PortalSessionTimeoutSeconds}; ");
            sb.Append($"{nameof(LockAtDrawerOpenTimeout)} = {LockAtDrawerOpenTimeout}; ");
            sb.Append($"{nameof(CompleteDrawerOpenForce)} = {CompleteDrawerOpenForce}; ");
            sb.Append($"{nameof(Language)} = {Language}; ");
            sb.Append($"{nameof(WorkOrderEntryEnabled)} = {WorkOrderEntryEnabled}; ");
            sb.Append($"{nameof(VerifyRequires2ndBadge)} = {VerifyRequires2ndBadge}; ");
            sb.Append($"{nameof(ArchiveImageQuality)} = {ArchiveImageQuality}; ");
            sb.Append($"{nameof(LogOutAlertWarning)} = {LogOutAlertWarning}; ");
            sb.Append($"{nameof(AudioAlertLevel)} = {AudioAlertLevel}; ");
            sb.Append($"{nameof(RequireEmployeeSignature)} = {RequireEmployeeSignature}; ");
            sb.Append($"{nameof(IssuedToolLockOut)} = {IssuedToolLockOut}; ");
            sb.Append($"{nameof(CompleteCribSessionOnBadgeScan)} = {CompleteCribSessionOnBadgeScan}; ");
            sb.Append($"{nameof(RequireKitLocationInspection)} = {RequireKitLocationInspection}; ");
            sb.Append($"{nameof(WorkLocationPromptOptions)} = {WorkLocationPromptOptions}; ");
            sb.Append($"{nameof(ToolCribNoAttendantSessions)} = {ToolCribNoAttendantSessions}; ");
            sb.Append($"{nameof(LockerHubAllowMultiSelectReturn)} = {LockerHubAllowMultiSelectReturn}; ");
            sb.Append($"{nameof(ToolScanActions)} = {ToolScanActions}; ");
            sb.Append($"{nameof(ToolConfirms)} = {ToolConfirms}; ");
            sb.Append($"{nameof(RebootDayTimeMinutes)} = {RebootDayTimeMinutes}; ");
            sb.Append($"{nameof(WorkOrderUiOption)} = {WorkOrderUiOption}; ");
            sb.Append($"{nameof(ZoomIdEnabled)} = {ZoomIdEnabled}; ");
            sb.Append($"{nameof(TambourImage)} = {TambourImage}; ");
            sb.Append($"{nameof(KeylessEntryInactivityTimeoutSeconds)} = {KeylessEntryInactivityTimeoutSeconds}; ");
            sb.Append($"{nameof(OptionsSerialized)} = " + OptionsSerialized + "; ");
            
            return sb.ToString();
        }
    }

    /// <summary>
    /// Extra settings carried inside WcfConfig as one JSON string rather than as separate data
    /// members. Json.NET matches stored strings to properties by their JSON names, so those names
    /// must stay stable for old strings to keep parsing.
    /// </summary>
    public class ConfigOptions : ILoggable
    {
        /// <summary>
        /// NullValueHandling.Ignore omits this key when the list is null, so a freshly created
        /// ConfigOptions serializes to "{}".
        /// </summary>
        [JsonProperty( PropertyName = "EEBS", NullValueHandling = NullValueHandling.Ignore)] // EEBS = Exclude Employee Badge Scan
        public List<UserScanSources> ExcludedFromEmployeeBadgeScan { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            // A null or empty list writes nothing, so default options log as an empty string. When
            // the list is null, the null-conditional Count is null, and null > 0 is false.
            if (ExcludedFromEmployeeBadgeScan?.Count > 0)
                sb.Append($"{nameof(ExcludedFromEmployeeBadgeScan)} = " + String.Join(",", ExcludedFromEmployeeBadgeScan) + "; ");


            return sb.ToString();
        }

        public ConfigOptions()
        {
        }
    }
}
