/*
 * Builds audit records for changes to local file servers, location contacts, location generics,
 * locations, favorites, location templates, template generics and maintenance types, with one
 * static factory per kind of change. Each factory fills one new WcfEventLog through an object
 * initializer and returns it without storing or sending it, so the caller decides where the record
 * goes. They share one pattern: an action code, an event time that falls back to the current UTC
 * time, the acting employee, a source location pair, and optional typed data ids and text. Records
 * for items tied to no single location point their parent source at EventLog.ROOT_LOCATION_ID,
 * while location-bound records take the location and its parent from the caller. Text that pairs
 * an old and a new value is composed by the EventLog formatting helpers rather than here.
 */
using System;
using System.ComponentModel;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Factories for local file server records. The server is identified only through DataType
    /// LocalFileServers and DataIDIs. No location source is set, and the parent source is fixed at
    /// the root location.
    /// </summary>
    public static class LocalFileServerLogBuilder
    {
        #region Local File Server Events

        /// <summary>
        /// Returns the record for a newly added server, carrying its id and path. A null eventTime
        /// becomes DateTime.UtcNow at the moment of the call. A given value is stored as is, with
        /// no conversion of its kind, so a local time stays local.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int localFileServerId, string localFileServerPath)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocalFileServerAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,

                Data = localFileServerPath
            };
            return log;
        }

        /// <summary>
        /// Sets the same fields as Added and differs only in Action, so a reader tells the two
        /// apart by Action alone. The deleted server's path is kept in Data, as in Added.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int localFileServerId, string localFileServerPath)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocalFileServerDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,

                Data = localFileServerPath
            };
            return log;
        }

        /// <summary>
        /// Stores only the new notes text in Data. The previous notes are not passed in, so the
        /// earlier value can only be found in older records with the same DataIDIs. For example,
        /// notes changed from "a" to "b" yield Data "b".
        /// </summary>
        public static WcfEventLog NotesChanged(DateTime? eventTime, int employeeId, int localFileServerId, string notesIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocalFileServerNotesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,

                Data = notesIs
            };
            return log;
        }

        /// <summary>
        /// Like NotesChanged, this records only the new path. Unlike the change methods of
        /// LocationLogBuilder, it does not go through FormatDataFieldForChange, so its Data holds a
        /// plain path, not an old/new pair.
        /// </summary>
        public static WcfEventLog PathChanged(DateTime? eventTime, int employeeId, int localFileServerId, string localFileServerPathIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocalFileServerPathChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocalFileServers,
                DataIDIs = localFileServerId,

                Data = localFileServerPathIs
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Contact records carry two employees: the acting one in EmployeeId, and the one added or
    /// removed as a contact in AffectedEmployeeId. The home location of the second employee goes
    /// into ParentAffEmpID.
    /// </summary>
    public class LocationContactLogBuilder
    {
        #region LocationContact Events

        /// <summary>
        /// The location and its parent fill LocationSourceID and ParentSourceID. No DataType or
        /// Data is set, so all detail lives in the id fields. For example, employee 7 making
        /// employee 12 (home location 3) a contact of location 40 under 5 gives EmployeeId 7,
        /// AffectedEmployeeId 12, ParentAffEmpID 3, LocationSourceID 40 and ParentSourceID 5.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId, int locationId, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationContactAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId
            };
            return log;
        }

        /// <summary>
        /// Mirrors Added field for field, and only Action differs. If a field is added to one of
        /// the two, the other needs the same field to stay comparable.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId, int locationId, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationContactDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Factories for location generic types, which are not tied to a location. The id goes in
    /// DataIDIs under DataType LocationGenerics, and the type name goes in Data.
    /// </summary>
    public static class LocationGenericLogBuilder
    {
        #region LocationGeneric Events

        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationGenericId, string typeName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationGenericAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationGenerics,
                DataIDIs = locationGenericId,

                Data = typeName
            };
            return log;
        }

        /// <summary>
        /// Records a deactivation rather than a deletion. The type name is stored again, the same
        /// as in Added.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int locationGenericId, string typeName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationGenericDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationGenerics,
                DataIDIs = locationGenericId,

                Data = typeName
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Factories for records about one location. Every method here takes the location and its
    /// parent from the caller and writes them to LocationSourceID and ParentSourceID.
    /// </summary>
    public static class LocationLogBuilder
    {
        #region Location Events

        /// <summary>
        /// Added, Deactivated and Reactivated carry only ids, with no DataType or Data, so Action
        /// alone tells the three apart.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
            return log;
        }

        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
            return log;
        }

        /// <summary>
        /// Uses the same fields as Deactivated, so the two records for one location can be matched
        /// by LocationSourceID.
        /// </summary>
        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
            return log;
        }

        /// <summary>
        /// The device's serial number is the only detail kept, in Data. The action used is
        /// LogActions.BoxAdded, while the deactivate and reactivate counterparts use LocationDevice
        /// actions.
        /// </summary>
        public static WcfEventLog DeviceAdded(DateTime? eventTime, int employeeId, int locationId, string serialNumber, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.BoxAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = serialNumber
            };
            return log;
        }

        /// <summary>
        /// Together with DeviceReactivated, this forms a pair that differs only in Action. Both
        /// keep the serial number in Data.
        /// </summary>
        public static WcfEventLog DeviceDeactivated(DateTime? eventTime, int employeeId, int locationId, string serialNumber, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationDeviceDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = serialNumber
            };
            return log;
        }

        public static WcfEventLog DeviceReactivated(DateTime? eventTime, int employeeId, int locationId, string serialNumber, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationDeviceReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = serialNumber
            };
            return log;
        }

        /// <summary>
        /// Takes no employee, so EmployeeId is never set here and keeps whatever WcfEventLog
        /// initializes it to. The old and new version strings are merged into Data by
        /// EventLog.FormatDataFieldForChange.
        /// </summary>
        public static WcfEventLog DeviceSoftwareVersionChanged(DateTime? eventTime, int locationId, string versionWas, string versionIs, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationDeviceSoftwareVersionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(versionWas, versionIs)
            };
            return log;
        }

        /// <summary>
        /// The enum value is turned into text through the TypeConverter that TypeDescriptor finds
        /// for LocationTypes, using the calling thread's current UI culture and no context. The
        /// same type can therefore be stored as different text if the converter or the culture
        /// differs between calls.
        /// </summary>
        public static WcfEventLog LocationTypeSet(DateTime? eventTime, int employeeId, int locationId, int parentLocationId, ToolControlSystem.Enums.LocationTypes type)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTypeSet,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = TypeDescriptor.GetConverter(typeof(ToolControlSystem.Enums.LocationTypes)).ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, type)
            };
            return log;
        }

        /// <summary>
        /// CustomIdChanged, NameChanged and NotesChanged share one shape.
        /// EventLog.FormatDataFieldForChange combines the old and new strings into Data, and no
        /// DataType is set, so the changed field is known only from Action.
        /// </summary>
        public static WcfEventLog CustomIdChanged(DateTime? eventTime, int employeeId, int locationId, string customIdWas, string customIdIs, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationCustomIdChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(customIdWas, customIdIs)
            };
            return log;
        }

        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int locationId, string nameWas, string nameIs, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs)
            };
            return log;
        }

        public static WcfEventLog NotesChanged(DateTime? eventTime, int employeeId, int locationId, string notesWas, string notesIs, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationNotesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                Data = EventLog.FormatDataFieldForChange(notesWas, notesIs)
            };
            return log;
        }

        /// <summary>
        /// The only record in this file that sets both DataIDWas and DataIDIs, typed as
        /// LocationTemplates. Each id is nullable, so a location gaining its first template passes
        /// null as templateWas, and one losing its template passes null as templateIs. The names go
        /// to Data through FormatDataFieldForChange.
        /// </summary>
        public static WcfEventLog TemplateChanged(DateTime? eventTime, int employeeId, int locationId, int? templateWas, int? templateIs, string templateNameWas, string templateNameIs, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDWas = templateWas,
                DataIDIs = templateIs,

                Data = EventLog.FormatDataFieldForChange(templateNameWas, templateNameIs)
            };
            return log;
        }

        /// <summary>
        /// The new parent goes into both LocationDestID and ParentDestID, so the destination pair
        /// names the same location twice, while parentLocationId stays on the source side. For
        /// example, location 40 under 5 gaining parent 8 gives source 40/5 and destination 8/8.
        /// </summary>
        public static WcfEventLog ParentAdded(DateTime? eventTime, int employeeId, int locationId, int parentIs, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationParentAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                LocationDestID = parentIs,
                ParentDestID = parentIs,
            };
            return log;
        }

        /// <summary>
        /// Same layout as ParentAdded, except that the parent being dropped fills both destination
        /// fields.
        /// </summary>
        public static WcfEventLog ParentRemoved(DateTime? eventTime, int employeeId, int locationId, int parentWas, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationParentRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                LocationDestID = parentWas,
                ParentDestID = parentWas,
            };
            return log;
        }

        /// <summary>
        /// Carries only the location ids, so which configuration was removed is not recorded.
        /// </summary>
        public static WcfEventLog ConfigRemoved(DateTime? eventTime, int employeeId, int locationId, int parentLocationId)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationConfigRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Factories for favorite locations. Unlike the other builders, eventTime comes last and is
    /// optional, so callers can omit it and get the current UTC time. The location being marked
    /// goes into LocationDestID, while the source pair names locationId and its parent.
    /// </summary>
    public static class LocationsFavoritesLogBuilder
    {
        #region LocationFavorites Events

        public static WcfEventLog Added(int employeeId, int locationId, int parentLocationId, int favoriteLocationId, DateTime? eventTime = null)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationFavoriteAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                LocationDestID = favoriteLocationId
            };
            return log;
        }

        /// <summary>
        /// Same fields as Added, with only the Action different.
        /// </summary>
        public static WcfEventLog Deleted(int employeeId, int locationId, int parentLocationId, int favoriteLocationId, DateTime? eventTime = null)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationFavoriteDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,

                LocationDestID = favoriteLocationId
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Factories for location templates, which hang under the root location, with the template id
    /// in DataIDIs and its name in Data. TemplateChanged in LocationLogBuilder uses the same
    /// DataType, so one template id can appear in both kinds of record.
    /// </summary>
    public static class LocationTemplateLogBuilder
    {
        #region Location Template Events

        /// <summary>
        /// Added and Deleted differ only in Action. Both keep the template name, so the Deleted
        /// record still names the template.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationTemplateId, string locationTemplateName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = locationTemplateName
            };
            return log;
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int locationTemplateId, string locationTemplateName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = locationTemplateName
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Factories for a generic attached to a location template, and this class is internal, so only
    /// its own assembly can call them. Every method stores the template id under DataType
    /// LocationTemplates. Each also combines the template name and the generic name through
    /// EventLog.FormatDataFieldForNameWithLabel, passing the template name first.
    /// </summary>
    internal class LocationTemplate_GenericLogBuilder
    {
        #region LocationTemplate_Generic Events

        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateGenericAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName)
            };
            return log;
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateGenericDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName)
            };
            return log;
        }

        /// <summary>
        /// WorkOrderEnabled and WorkOrderDisabled record a switch of the work order setting. No
        /// flag is stored, so Action alone carries the new state.
        /// </summary>
        public static WcfEventLog WorkOrderEnabled(DateTime? eventTime, int employeeId, int locationTemplateId,string templateName, string genericName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateGenericWorkOrderEnabledEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,
                
                Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName)
            };
            return log;
        }

        public static WcfEventLog WorkOrderDisabled(DateTime? eventTime, int employeeId, int locationTemplateId, string templateName, string genericName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.LocationTemplateGenericWorkOrderEnabledDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.LocationTemplates,
                DataIDIs = locationTemplateId,

                Data = EventLog.FormatDataFieldForNameWithLabel(templateName, genericName)
            };
            return log;
        }

        #endregion
    }
    /// <summary>
    /// Factories for maintenance types, whose names are given per language. The language is passed
    /// as the label argument of the EventLog formatting helpers, and the type id goes in DataIDIs
    /// under DataType MaintenanceTypes.
    /// </summary>
    public static class MaintenanceTypeLogBuilder
    {
        #region MaintenanceTypes Events

        /// <summary>
        /// Added and Deleted pass the language and the name to FormatDataFieldForNameWithLabel, so
        /// the record states which language the name was given in.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int maintenanceTypeId, string language, string maintenanceName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.MaintenanceTypeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,

                Data = EventLog.FormatDataFieldForNameWithLabel(language, maintenanceName)
            };
            return log;
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int maintenanceTypeId, string language, string maintenanceName)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.MaintenanceTypeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,

                Data = EventLog.FormatDataFieldForNameWithLabel(language, maintenanceName)
            };
            return log;
        }

        /// <summary>
        /// Unlike Added and Deleted, this uses FormatDataFieldForChangeWithLabel, which takes the
        /// language plus the old and new names, so one record holds both names for one language.
        /// For example, renaming type 4 from "Oil" to "Lube" passes the language, "Oil" and "Lube",
        /// and sets DataIDIs to 4.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int maintenanceTypeId, string language, string nameWas, string nameIs)
        {
            WcfEventLog log = new WcfEventLog()
            {
                Action = LogActions.MaintenanceTypeNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,

                EmployeeId = employeeId,

                ParentSourceID = EventLog.ROOT_LOCATION_ID,

                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,

                Data = EventLog.FormatDataFieldForChangeWithLabel(language, nameWas, nameIs)
            };
            return log;
        }

        #endregion
    }
}
