/*
 * Builds audit-log records that describe edits to a status type, with one static factory method
 * per kind of change. Every method fills the same fixed block: the acting employee, the status
 * type's id in DataIDIs, the StatusTypes data type, the root location constant as parent source,
 * and a timestamp that falls back to the current UTC time when none is given. The methods differ
 * only in the LogActions value they set and, for edits to text, colour or behaviour, in a Data
 * field built from the old and new values. The class keeps no state, so calls can come in any
 * order and each returns a new object.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// To log a new kind of status-type change, add a method that copies the shared field block and
    /// swaps in its action; no helper sets those fields centrally, so a field left out of the
    /// initializer keeps whatever default WcfEventLog gives it.
    /// </summary>
    public static class StatusTypeLogBuilder
    {
        /// <summary>
        /// Logs a change to the custom text in one language. The action is
        /// StatusTypeNameCommonChanged rather than a name matching this method, so search the log
        /// by that value. The language is passed as the label to FormatDataFieldForChangeWithLabel,
        /// together with the old and new text, and that helper decides the layout of Data. With
        /// eventTime null, the time is read from DateTime.UtcNow when this method runs; a supplied
        /// value is kept as given, whatever its DateTimeKind.
        /// </summary>
        public static WcfEventLog CustomTextChanged(DateTime? eventTime, int employeeId, int statusTypeId, string language, string customTextWas, string customTextIs) => new WcfEventLog
        {
            Action = LogActions.StatusTypeNameCommonChanged,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId,
            Data = EventLog.FormatDataFieldForChangeWithLabel(language, customTextWas, customTextIs)
        };
        /// <summary>
        /// Same shape as CustomTextChanged, with the language as label, but for the abbreviation;
        /// it maps to StatusTypeNameAbbreviationChanged, so the two text edits stay distinguishable
        /// only by action.
        /// </summary>
        public static WcfEventLog AbbrevTextChanged(DateTime? eventTime, int employeeId, int statusTypeId, string language, string abbrevTextWas, string abbrevTextIs) => new WcfEventLog
        {
            Action = LogActions.StatusTypeNameAbbreviationChanged,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId,
            Data = EventLog.FormatDataFieldForChangeWithLabel(language, abbrevTextWas, abbrevTextIs)
        };
        /// <summary>
        /// A colour has no language, so the unlabelled FormatDataFieldForChange receives only the
        /// old and new strings. This method does not parse or normalise them, so whatever colour
        /// notation the caller uses reaches the helper unchanged.
        /// </summary>
        public static WcfEventLog BackgroundColorChanged(DateTime? eventTime, int employeeId, int statusTypeId, string colorWas, string colorIs) => new WcfEventLog
        {
            Action = LogActions.StatusTypeBackgroundColorChanged,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId,
            Data = EventLog.FormatDataFieldForChange(colorWas, colorIs)
        };
        /// <summary>
        /// This is the first of the enable/disable pairs. These set no Data, so the direction of
        /// the change lives only in the action value, and the caller chooses the Enabled or
        /// Disabled builder from the setting's new state. If records are built some time after the
        /// change is saved, passing the save time keeps EventTime from drifting to the moment of
        /// building.
        /// </summary>
        public static WcfEventLog ToolboxToolEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolboxToolEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This differs from ToolboxToolEnabled only in the action, so calling the wrong one of the
        /// pair logs the opposite state with no other field to reveal it.
        /// </summary>
        public static WcfEventLog ToolboxToolDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolboxToolDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The toolbox device pair uses actions spelled StatusTypeToolBoxDevice with a capital B,
        /// unlike the ToolboxTool actions above, so a search over LogActions names should allow for
        /// both spellings.
        /// </summary>
        public static WcfEventLog ToolboxDeviceEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolBoxDeviceEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This is the disable half of the toolbox device pair; it sets only the shared block and
        /// its own action.
        /// </summary>
        public static WcfEventLog ToolboxDeviceDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolBoxDeviceDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The locker settings follow the same pattern as the toolbox: a tool pair, then a device
        /// pair, each with its own action and no Data.
        /// </summary>
        public static WcfEventLog LockerToolEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeLockerToolEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog LockerToolDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeLockerToolDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// In the locker device pair, only the action separates it from the locker tool pair, so
        /// the tool and device settings of a status type are logged as separate events.
        /// </summary>
        public static WcfEventLog LockerDeviceEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeLockerDeviceEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog LockerDeviceDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeLockerDeviceDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This starts the tool crib tool pair; the tool crib device pair comes further down, after
        /// the portal tool pair, not next to this one.
        /// </summary>
        public static WcfEventLog ToolCribToolEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolCribToolEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog ToolCribToolDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolCribToolDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The LockerHub builders map to actions named StatusTypeHub, without the word Locker, so
        /// the method name and the logged action name differ.
        /// </summary>
        public static WcfEventLog LockerHubToolEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeHubToolEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog LockerHubToolDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeHubToolDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The issued-tool lockout setting maps to StatusTypeIssuedLockOutLockerHubTool actions,
        /// spelled LockOut in the action but Lockout in the method. Like the other toggles, it
        /// records only which way the setting flipped.
        /// </summary>
        public static WcfEventLog IssuedToolLockoutLockerHubToolEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeIssuedLockOutLockerHubToolEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This is the disable half of the lockout pair; it carries no Data.
        /// </summary>
        public static WcfEventLog IssuedToolLockoutLockerHubToolDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeIssuedLockOutLockerHubToolDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The drop-off setting for the hub maps to StatusTypeHubToolDropOff actions and is logged
        /// apart from the plain hub tool setting above.
        /// </summary>
        public static WcfEventLog LockerHubToolDropOffEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeHubToolDropOffEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog LockerHubToolDropOffDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeHubToolDropOffDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This is the portal tool pair; the portal device pair appears later, after the hub device
        /// pair.
        /// </summary>
        public static WcfEventLog PortalToolEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypePortalToolEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog PortalToolDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypePortalToolDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The tool crib device pair, defined apart from its tool pair, still fills the same fixed
        /// fields as every other toggle here.
        /// </summary>
        public static WcfEventLog ToolCribDeviceEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolCribDeviceEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog ToolCribDeviceDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeToolCribDeviceDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The hub device pair, like the hub tool builders, maps to actions named StatusTypeHub
        /// rather than StatusTypeLockerHub.
        /// </summary>
        public static WcfEventLog LockerHubDeviceEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeHubDeviceEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog LockerHubDeviceDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeHubDeviceDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This is the portal device pair; it has the same fixed fields and no Data.
        /// </summary>
        public static WcfEventLog PortalDeviceEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypePortalDeviceEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog PortalDeviceDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypePortalDeviceDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The keyless entry device pair has no matching tool pair in this class; only the device
        /// setting is logged.
        /// </summary>
        public static WcfEventLog KeylessEntryDeviceEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeKeylessEntryDeviceEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog KeylessEntryDeviceDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeKeylessEntryDeviceDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// A behaviour change is logged like a colour change, with the old and new values and no
        /// label. Because the parameters are strings, the caller decides how a behaviour is written
        /// as text before the call, and this builder does no conversion.
        /// </summary>
        public static WcfEventLog BehaviorChanged(DateTime? eventTime, int employeeId, int statusTypeId, string behaviorWas, string behaviorIs) => new WcfEventLog
        {
            Action = LogActions.StatusTypeBehaviorChanged,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId,
            Data = EventLog.FormatDataFieldForChange(behaviorWas, behaviorIs)
        };
        /// <summary>
        /// The return clear prompt pair records only the new on or off state through its action.
        /// </summary>
        public static WcfEventLog ReturnClearPromptEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeReturnClearPromptEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog ReturnClearPromptDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeReturnClearPromptDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The block-set-when-present pair is another flag toggle; its state change is carried by
        /// the action value alone.
        /// </summary>
        public static WcfEventLog BlockSetWhenPresentEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeBlockSetWhenPresentEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog BlockSetWhenPresentDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeBlockSetWhenPresentDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The andon blink and solid settings each have their own Enabled and Disabled actions.
        /// Each builder sets only one action, so a caller changing both settings builds one record
        /// for each.
        /// </summary>
        public static WcfEventLog AndonCustomBlinkEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeAndonCustomBlinkEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog AndonCustomBlinkDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeAndonCustomBlinkDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This is the solid counterpart of the andon blink pair, with the same fixed fields.
        /// </summary>
        public static WcfEventLog AndonCustomSolidEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeAndonCustomSolidEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        public static WcfEventLog AndonCustomSolidDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeAndonCustomSolidDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// The suppress-andon pair is the last toggle; like all the others it sets no Data, and a
        /// null eventTime falls back to the UTC time at the call.
        /// </summary>
        public static WcfEventLog SuppressAndonCustomEnabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeSuppressAndonCustomEnabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
        /// <summary>
        /// This is the disable half of the suppress-andon pair, differing from the enable half only
        /// in its action.
        /// </summary>
        public static WcfEventLog SuppressAndonCustomDisabled(DateTime? eventTime, int employeeId, int statusTypeId) => new WcfEventLog
        {
            Action = LogActions.StatusTypeSuppressAndonCustomDisabled,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.StatusTypes,
            DataIDIs = statusTypeId
        };
    }
}
