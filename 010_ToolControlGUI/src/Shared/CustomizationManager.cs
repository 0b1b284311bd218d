/*
 * Holds dashboard widget layouts for the current employee and for the root location. The refresh
 * option fixed at construction decides whether they are read from a database, streamed from the
 * service, or left empty. Each refresh stores the first serialized customization of each dashboard
 * type and drops the parsed lists. The private properties rebuild those lists on first access by
 * parsing and validating the JSON, falling back to built-in defaults. Callers request a layout by
 * GUI type, either the one to display or the one to edit. A customization update event triggers a
 * new refresh, and every public refresh announces completion with its own event.
 */
using GuiShared;
using static GuiShared.Events;
using GuiShared.ServiceInterface;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using Common;
using Common.EventAggregator.Events;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;
using ToolControlGUI.Dashboard;

namespace ToolControlGUI.Shared
{
    public class CustomizationManager : IDisposable
    {
        /// <summary>
        /// Chooses the source used by Refresh(). DefaultsOnly never reads any store, so every
        /// dashboard resolves to the built-in layouts.
        /// </summary>
        public enum RefreshOptions
        {
            DefaultsOnly,
            Database,
            Service
        }

        private readonly RefreshOptions mRefreshOption;
        /// <summary>
        /// Each dashboard has a pair of fields: the serialized record stored by the last refresh,
        /// and a cached parsed list that stays null until its property first reads it. Employee
        /// pairs come from the current employee's customizations and global pairs from the root
        /// location's.
        /// </summary>
        private List<CustomDashboardWidget> mEmployeeAdminDashboardCustom;
        private WcfCustomization mEmployeeAdminDashboardSerialized;
        private List<CustomDashboardWidget> mGlobalAdminDashboardCustom;
        private WcfCustomization mGlobalAdminDashboardSerialized;
        private List<CustomDashboardWidget> mEmployeeToolCribDashboardCustom;
        private WcfCustomization mEmployeeToolCribDashboardSerialized;
        private List<CustomDashboardWidget> mGlobalToolCribDashboardCustom;
        private WcfCustomization mGlobalToolCribDashboardSerialized;
        private List<CustomDashboardWidget> mGlobalPortalDashboardCustom;
        private WcfCustomization mGlobalPortalDashboardSerialized;
        private readonly IDisplayManagerBase mInfo;

        /// <summary>
        /// Parses the stored record on first read and keeps the result until the next refresh
        /// clears it. A missing or invalid record caches the default layout instead. The other four
        /// properties follow the same pattern.
        /// </summary>
        private List<CustomDashboardWidget> EmployeeAdminDashboardCustom
        {
            get
            {
                if (mEmployeeAdminDashboardCustom == null)
                    mEmployeeAdminDashboardCustom = GetCustomizedDashboard(mEmployeeAdminDashboardSerialized);
                return mEmployeeAdminDashboardCustom;
            }
        }

        private List<CustomDashboardWidget> GlobalAdminDashboardCustom
        {
            get
            {
                if (mGlobalAdminDashboardCustom == null)
                    mGlobalAdminDashboardCustom = GetCustomizedDashboard(mGlobalAdminDashboardSerialized);
                return mGlobalAdminDashboardCustom;
            }
        }

        private List<CustomDashboardWidget> EmployeeToolCribDashboardCustom
        {
            get
            {
                if (mEmployeeToolCribDashboardCustom == null)
                    mEmployeeToolCribDashboardCustom = GetCustomizedDashboard(mEmployeeToolCribDashboardSerialized);
                return mEmployeeToolCribDashboardCustom;
            }
        }

        private List<CustomDashboardWidget> GlobalToolCribDashboardCustom
        {
            get
            {
                if (mGlobalToolCribDashboardCustom == null)
                    mGlobalToolCribDashboardCustom = GetCustomizedDashboard(mGlobalToolCribDashboardSerialized);
                return mGlobalToolCribDashboardCustom;
            }
        }

        private List<CustomDashboardWidget> GlobalPortalDashboardCustom
        {
            get
            {
                if (mGlobalPortalDashboardCustom == null)
                    mGlobalPortalDashboardCustom = GetCustomizedDashboard(mGlobalPortalDashboardSerialized);
                return mGlobalPortalDashboardCustom;
            }
        }

        /// <summary>
        /// Serializes public refreshes, so a refresh started by an update event cannot interleave
        /// its field writes with another refresh.
        /// </summary>
        private readonly object mRefreshLock = new object();

        public CustomizationManager(IDisplayManagerBase info, RefreshOptions refreshStyle = RefreshOptions.DefaultsOnly)
        {
            mInfo = info;
            mRefreshOption = refreshStyle;
            // Service always loads at construction, and Database loads only when a connection
            // string exists. Otherwise the fields are cleared directly, which skips the lock and
            // publishes no refreshed event.
            if (refreshStyle == RefreshOptions.Service || (refreshStyle == RefreshOptions.Database && info.DbConnectionString != null))
                Refresh();
            else
                Refresh(null, null);

            // Subscribing after the initial load means update notifications are handled only once
            // the first load has finished. The handler is requested on a background thread.
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Subscribe(OnCustomizationUpdated, ThreadOption.BackgroundThread, true);
        }

        public void Dispose()
        {
            // Detaches the update handler. Without this call the subscription stays registered and
            // this instance keeps refreshing on each customization update.
            mInfo.EventManager.GetEvent<CustomizationUpdateEvent>().Unsubscribe(OnCustomizationUpdated);
        }

        /// <summary>
        /// Opens its own connection on each call and disposes it before the records are stored. The
        /// employee query requires CurrentEmployee to be set; the location query reads the root
        /// location's defaults.
        /// </summary>
        private void RefreshFromDatabase()
        {
            List<WcfCustomization> employeeCustomsList, locationCustomsList;
            using (DbConnection conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                Database.Getters.WcfCustomizationGetter wcfCustomizationGetter = new Database.Getters.WcfCustomizationGetter(conn);
                employeeCustomsList = wcfCustomizationGetter.FilterByDefaultForEmployeeId(mInfo.CurrentEmployee.Id);
                locationCustomsList = wcfCustomizationGetter.FilterByDefaultForLocationId(EventLog.ROOT_LOCATION_ID);
            }

            Refresh(employeeCustomsList, locationCustomsList);
        }

        private void RefreshFromService()
        {
            DbSyncer dbSyncer = new DbSyncer(mInfo);
            // The locked employee gets an empty list, which leaves every employee record null, so
            // effective dashboards fall back to the global layouts.
            var employeeCustomsList = mInfo.CurrentEmployee.Id == EmployeeDefaults.EmployeeLocked.Id
                                // Bypass computational effort during first login of wizard account.
                                ? new List<WcfCustomization>(0)
                                : dbSyncer.StreamCustomizations(mInfo.CurrentEmployee.Id, null, null);
            // Location customizations always come from the root location, whatever the employee.
            var locationCustomsList = dbSyncer.StreamCustomizations(null, EventLog.ROOT_LOCATION_ID, null);
            Refresh(employeeCustomsList, locationCustomsList);
        }

        /// <summary>
        /// Ignores which customization changed and reloads everything from the configured source.
        /// </summary>
        private void OnCustomizationUpdated(int customizationId)
        {
            Log.Write($"Customization ID {customizationId} updated ... refreshing");
            Refresh();
        }

        /// <summary>
        /// Runs under the lock and publishes CustomizationsRefreshedEvent even after a failure. Any
        /// exception from the source is logged and replaced by clearing all records, so the
        /// dashboards revert to defaults rather than keeping stale data.
        /// </summary>
        public void Refresh()
        {
            lock(mRefreshLock)
            {
                try
                {
                    switch (mRefreshOption)
                    {
                        case RefreshOptions.DefaultsOnly:
                            Refresh(null, null);
                            break;
                        case RefreshOptions.Database:
                            RefreshFromDatabase();
                            break;
                        case RefreshOptions.Service:
                            RefreshFromService();
                            break;
                    }
                    
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    Refresh(null, null);
                }

                mInfo.EventManager.GetEvent<CustomizationsRefreshedEvent>().Publish(null);
            }


        }

        /// <summary>
        /// Keeps the first record of each dashboard type from each list, so later duplicates are
        /// ignored, and a null list clears its fields. Portal dashboards come only from the
        /// location list. Resetting the cached lists makes the next property read parse the new
        /// records.
        /// </summary>
        private void Refresh(List<WcfCustomization> employeeCustomsList, List<WcfCustomization> locationCustomsList)
        {
            mEmployeeAdminDashboardSerialized =
                employeeCustomsList?.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.AdminDashboard);
            mEmployeeToolCribDashboardSerialized =
                employeeCustomsList?.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.ToolCribDashboard);

            mGlobalAdminDashboardSerialized =
                locationCustomsList?.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.AdminDashboard);
            mGlobalToolCribDashboardSerialized =
                locationCustomsList?.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.ToolCribDashboard);
            mGlobalPortalDashboardSerialized =
                locationCustomsList?.FirstOrDefault(c => c.CustomizationType == CustomizationTypes.PortalDashboard);

            mEmployeeAdminDashboardCustom = null;
            mGlobalAdminDashboardCustom = null;
            mEmployeeToolCribDashboardCustom = null;
            mGlobalToolCribDashboardCustom = null;
            mGlobalPortalDashboardCustom = null;
        }

        /// <summary>
        /// Deserializes the record's JSON into widgets and validates them against the record's
        /// customization type. A null record, a validation error and a parse exception all yield
        /// the defaults for the host's own GUI type taken from mInfo, not for the record's type.
        /// For example, an invalid AdminDashboard record read in a Portal host returns the
        /// three-widget Portal layout.
        /// </summary>
        public List<CustomDashboardWidget> GetCustomizedDashboard(WcfCustomization custom)
        {
            if (custom != null)
            {
                try
                {
                    var dashWidgetList = JsonConvert.DeserializeObject<List<CustomDashboardWidget>>(custom.SerializedData);
                    var validationErrors = CustomDashboardWidget.Validate(dashWidgetList, custom.CustomizationType);
                    if (validationErrors.Count > 0)
                    {
                        // Writes one line per validation error before falling back.
                        Log.Write(string.Join("\n", validationErrors.Select(e => e.LogInfo())));
                        return DefaultDashboardWidgets(mInfo.GuiType);
                    }
                    return dashWidgetList;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    // Don't return yet, we'll just go ahead and return defaults afterwards.
                }
            }
            return DefaultDashboardWidgets(mInfo.GuiType);
        }

        /// <summary>
        /// Returns the parsed list an editor should change: the employee or the global layout for
        /// admin and tool crib hosts. Portal-style hosts have only a global layout, so the flag is
        /// ignored for them. Host types without dashboards throw NotSupportedException here,
        /// whereas GetTargetSerializedDashboard returns null for them.
        /// </summary>
        public List<CustomDashboardWidget> GetDashboardCustomizationTarget(GuiTypes guiType, bool isForCurrentEmployee)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return isForCurrentEmployee ? EmployeeAdminDashboardCustom : GlobalAdminDashboardCustom;
                case GuiTypes.ToolCrib:
                    return isForCurrentEmployee ? EmployeeToolCribDashboardCustom : GlobalToolCribDashboardCustom;
                case GuiTypes.Portal:
                case GuiTypes.RotaryTambour:
                    return GlobalPortalDashboardCustom;
                case GuiTypes.Device:
                case GuiTypes.LockerHub:
                case GuiTypes.KeylessEntry:
                case GuiTypes.ServiceConfig:
                    throw new NotSupportedException(guiType.ToString());
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Produces JSON in the same form that GetCustomizedDashboard reads from SerializedData.
        /// </summary>
        public static string SerializeCustomDashboard(List<CustomDashboardWidget> dashboardWidgets)
        {
            return JsonConvert.SerializeObject(dashboardWidgets);
        }

        /// <summary>
        /// Builds a new list on each call, so callers can change the result without affecting later
        /// defaults. Host types without dashboards get an empty list rather than an exception.
        /// </summary>
        public static List<CustomDashboardWidget> DefaultDashboardWidgets(GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.Portal:
                case GuiTypes.RotaryTambour:
                    // Widgets are given as type, column, row, width and height. DeviceToolStatus covers
                    // columns 0-7 and rows 0-11; SystemStatus and RecentEvents share rows
                    // 12-15 with widths 3 and 5, filling 8 columns.
                    return new List<CustomDashboardWidget>
                    {
                        new CustomDashboardWidget(DashboardWidgetTypes.DeviceToolStatus, 0, 0, 8, 12),
                        new CustomDashboardWidget(DashboardWidgetTypes.SystemStatus, 0, 12, 3, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.RecentEvents, 3, 12, 5, 4),
                    };
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                    // Widgets fill 16 columns. The top row spans columns 0-4, 4-10 and 10-16, each
                    // 4 rows high. The second row starts at row 4 and spans columns 0-3, 3-6, 6-9
                    // and 9-16.
                    return new List<CustomDashboardWidget>
                    {
                        new CustomDashboardWidget(DashboardWidgetTypes.DeviceStatusList, 0, 0, 4, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.EmployeeIssuedToolsBarGraph, 4, 0, 6, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph, 10, 0, 6, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.SystemStatus, 0, 4, 3, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.WorkLocationStatusList, 3, 4, 3, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.DeviceIssuedToolsBarGraph, 6, 4, 3, 4),
                        new CustomDashboardWidget(DashboardWidgetTypes.RecentEvents, 9, 4, 7, 4),
                    };
                case GuiTypes.Device:
                case GuiTypes.LockerHub:
                case GuiTypes.KeylessEntry:
                case GuiTypes.ServiceConfig:
                    return new List<CustomDashboardWidget>();
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Agrees with the lookups in this class: only admin and tool crib hosts have an employee
        /// layout, and unknown types throw.
        /// </summary>
        public static bool SupportsEmployeeCustomization(GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                case GuiTypes.ToolCrib:
                    return true;
                case GuiTypes.Portal:
                case GuiTypes.RotaryTambour:
                    return false;
                case GuiTypes.Device:
                case GuiTypes.LockerHub:
                case GuiTypes.KeylessEntry:
                case GuiTypes.ServiceConfig:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Returns the raw record behind a layout. Null means nothing was stored for that
        /// combination, which includes employee requests on portal-style hosts and all hosts
        /// without dashboards.
        /// </summary>
        public WcfCustomization GetTargetSerializedDashboard(GuiTypes guiType, bool isEmployeeCustom)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return isEmployeeCustom ? mEmployeeAdminDashboardSerialized : mGlobalAdminDashboardSerialized;
                case GuiTypes.ToolCrib:
                    return isEmployeeCustom ? mEmployeeToolCribDashboardSerialized : mGlobalToolCribDashboardSerialized;
                case GuiTypes.Portal:
                case GuiTypes.RotaryTambour:
                    return isEmployeeCustom ? null : mGlobalPortalDashboardSerialized;
                case GuiTypes.Device:
                case GuiTypes.LockerHub:
                case GuiTypes.KeylessEntry:
                case GuiTypes.ServiceConfig:
                    return null;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        /// <summary>
        /// Chooses the layout to display. An employee record, when present, wins over the global
        /// one even if it fails to parse; in that case the defaults are shown rather than the
        /// global layout. Portal-style hosts always show the global layout, and hosts without
        /// dashboards get null.
        /// </summary>
        public List<CustomDashboardWidget> GetEffectiveDisplayDashboardWidgets(GuiTypes guiType)
        {
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    if (mEmployeeAdminDashboardSerialized != null)
                    {
                        return EmployeeAdminDashboardCustom;
                    }
                    return GlobalAdminDashboardCustom;
                case GuiTypes.ToolCrib:
                    if (mEmployeeToolCribDashboardSerialized != null)
                    {
                        return EmployeeToolCribDashboardCustom;
                    }
                    return GlobalToolCribDashboardCustom;
                case GuiTypes.Portal:
                case GuiTypes.RotaryTambour:
                    return GlobalPortalDashboardCustom;
                case GuiTypes.Device:
                case GuiTypes.LockerHub:
                case GuiTypes.KeylessEntry:
                case GuiTypes.ServiceConfig:
                    return null;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }
    }
}
