/*
 * Shows a saved report chosen by the user as a dashboard tile, builds dashboard tiles by type, and
 * defines the base class they share. The custom report tile loads the stored report definition by
 * id over its own database connection. It keeps the request and the built report in fields, and on
 * each Refresh it runs the report against the caller's connection and fills its grid. A report
 * update event for the same id rebuilds the tile. LaunchConfiguration lets the user pick another
 * report, which replaces the id and reloads.
 */
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Input;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.DataGridControl;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Dashboard
{
  public class CustomReportWidget : AbstractDashboardWidget
  {
    public string ReportTitle { get; set; }

    /// <summary>
    /// Report id shown by the tile and returned as ConfigId; set by the constructor and replaced
    /// when the user picks a report during configuration.
    /// </summary>
    private int mCustomReportId;
    /// <summary>
    /// LoadReport sets this and mReport together and nulls both on every failure path, so Refresh
    /// can test both to know whether a usable report exists.
    /// </summary>
    private WcfReportRequestData mReportRequest;
    private AbstractReport mReport;

    public override int ConfigId => mCustomReportId;

    /// <summary>
    /// A personal dashboard lists reports filtered by the current employee's id, and a global one
    /// uses owner id -1. Only types that support local database access are offered, the same test
    /// LoadReport applies. For a global dashboard the prompt adds a note that the report must be
    /// public.
    /// </summary>
    public override void LaunchConfiguration(bool isPersonalDashboard, Action<bool> callback)
    {
      List<WcfReport> reports;
      using (var _dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
      {
        _dbCon.Open();
        // The list is materialized before the connection is disposed, so the overlays below run
        // with no open connection.
        reports = new WcfReportGetter(_dbCon, null, null).FilterByOwnerId(isPersonalDashboard ? mInfo.CurrentEmployee.Id : -1, true);
      }

      var availableReports = reports.Where(r => ReportDataDownloadVM.RequestSupportsLocalDbAccess(r.ReportType, mInfo.GuiType, true)).ToList();
      if (availableReports.Count == 0)
      {
        // When the message closes it passes null, so the callback receives false and the current
        // report id stays unchanged.
        new MessageOverlayVM(GUIStrings.CustomReportNoneAvailable, mInfo, () => OnCustomReportSelected(callback, null)).Launch();
      }
      else
      {
        var selectors = availableReports.Select(r => new ReportSelection(r.Id, r.ReportType, r.Name, r.Description, r.Owner, r.Data)).ToList();
        new ListPickerOverlayVM(mInfo, GUIStrings.CustomReportSelectForControl + (isPersonalDashboard ? string.Empty : ("\n" + GUIStrings.CustomReportGlobalDashboardMustBePublic)), selectors, null, (IScreenObject sr) => OnCustomReportSelected(callback, sr)).Launch();
      }
    }

    /// <summary>
    /// A selection stores the new id and reloads before the callback runs, so the caller already
    /// sees the new title. Null, from an empty list, leaves all state as it was and reports false.
    /// </summary>
    private void OnCustomReportSelected(Action<bool> callback, IScreenObject selectedReport)
    {
      if (selectedReport != null)
      {
        mCustomReportId = selectedReport.Id;
        LoadReportData();
      }
      callback?.Invoke(selectedReport != null);
    }

    public ReportDataGridVM DataGridData { get; }

    /// <summary>
    /// The report is loaded here, so a bad id produces a tile with the fallback title rather than
    /// an exception.
    /// </summary>
    public CustomReportWidget(IDisplayManagerInfo info, int? currentLocationIdOverride, int customReportId) : base(info, currentLocationIdOverride)
    {
      mCustomReportId = customReportId;
      DataGridData = new ReportDataGridVM(info, null, null);
      LoadReportData();
      ClearAllFiltersCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.ToolMonitor_Dashboard_CustomReportWidget, HandlerType.DisplayOverlay, true)
      {
        CanExecuteDelegate = (object x) => IsFiltered,
        ExecuteDelegate = (object x) => ClearFilters()
      };
      // Delivered on the UI thread; Dispose removes this subscription.
      mInfo.EventManager.GetEvent<GuiShared.Events.ReportUpdateEvent>().Subscribe(OnReportUpdatedEvent, Common.EventAggregator.Events.ThreadOption.UIThread, true);
    }

    public override void Dispose()
    {
      mInfo.EventManager.GetEvent<GuiShared.Events.ReportUpdateEvent>().Unsubscribe(OnReportUpdatedEvent);
      DataGridData.Dispose();
    }

    private void LoadReportData()
    {
      LoadReport(mCustomReportId);
      // Any failure in LoadReport leaves mReport null, which selects the not-available title.
      ReportTitle = mReport?.Name ?? GUIStrings.BackingReportNotAvailable;
    }

    /// <summary>
    /// Updates for other report ids are ignored. After a reload the tile publishes a status-type
    /// update with -1.
    /// </summary>
    private void OnReportUpdatedEvent(int reportId)
    {
      if (reportId == mCustomReportId)
      {
        Log.Write("Rebuilding dashboard report widget after report updated event");
        LoadReportData();
        mInfo.EventManager.GetEvent<GuiShared.Events.StatusTypeUpdateEvent>().Publish(-1);
      }
    }

    public ICommand ClearAllFiltersCommand { get; }

    public bool IsFiltered => DataGridData.IsFiltered;

    public void ClearFilters()
    {
      DataGridData.ClearFilters();
    }

    /// <summary>
    /// Three outcomes null both fields: the id is not found, the type lacks local access, or any
    /// exception occurs while reading or building. After that, Refresh leaves the grid untouched.
    /// </summary>
    private void LoadReport(int reportId)
    {
      try
      {
        using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
        {
          dbCon.Open();
          
          var wcfReport = new WcfReportGetter(dbCon, null, null).GetByPrimaryKey(reportId);
          if (wcfReport != null)
          {
            // Uses the invariant culture name and the local time zone id. The location captured
            // here is only a starting value, because Refresh overwrites it on every call.
            mReportRequest = new WcfReportRequestData(wcfReport.ReportType, mInfo.DbConnectionString, CultureInfo.InvariantCulture.Name, TimeZoneInfo.Local.Id, CurrentLocationId, null, reportId, true);
            if (ReportDataDownloadVM.RequestSupportsLocalDbAccess(wcfReport.ReportType, mInfo.GuiType, true))
            {
              var nodes = AbstractReport.DataContractDeserializeReportNodes(wcfReport.Data);
              mReport = ReportFactory.CreateReport(mReportRequest, nodes, false);

              // Name and description are copied from the stored row onto the built report;
              // LoadReportData reads Name for the tile title.
              mReport.Name = wcfReport.Name;
              mReport.Description = wcfReport.Description;
            }
            else
            {
              mReportRequest = null;
              mReport = null;
              Log.Write(Common.Log.Type.Warning, $"Requested report id {reportId} type {wcfReport.ReportType} for custom report widget does not support local access");
            }
          }
          else
          {
            mReportRequest = null;
            mReport = null;
            Log.Write(Common.Log.Type.Warning, $"Could not load requested report id {reportId} for custom report widget");
          }
        }

      }
      catch (Exception e)
      {
        mReportRequest = null;
        mReport = null;
        Log.Write(Common.Log.Type.Error, $"Failed to construct report id {reportId} for custom report widget:\n{e}");
      }
    }

    /// <summary>
    /// Uses the caller's connection and ignores issuedToolTemp. If no report loaded, nothing
    /// happens and the grid keeps whatever it last showed.
    /// </summary>
    public override void Refresh(System.Data.Common.DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
    {
      if (mReportRequest != null && mReport != null)
      {
        // Re-read on each refresh so a change of the current location takes effect without
        // rebuilding the report.
        mReportRequest.CurrentLocationId = CurrentLocationId;
        try
        {
          var reportData = ReportFactory.GetReportData(mReportRequest, mReport, dbConnection);
          DataGridData.HandleReportData(reportData, mReport, 3, null);
        }
        catch (Exception e)
        {
          Log.Write(Common.Log.Type.Error, $"Failed to refresh custom report widget, id: {mReportRequest.ReportId}, type {mReportRequest.ReportType}, locId: {mReportRequest.CurrentLocationId}\n{e}");
          // On failure the old rows are dropped and a single error cell is shown in their place.
          DataGridData.ClearData();
          DataGridData.CreateSingleElementDataGrid(GUIStrings.Error, $"{GUIStrings.Error} @ {GUIStrings.Refresh}", null);
        }
      }
    }
  }

  /// <summary>
  /// Maps a dashboard widget type to its tile view model, passing every tile the same display info.
  /// </summary>
  public class DashboardWidgetFactory
  {
    private readonly IDisplayManagerInfo mInfo;

    public DashboardWidgetFactory(IDisplayManagerInfo info)
    {
      mInfo = info;
    }

    /// <summary>
    /// configSetting is used only by the custom report tile, as its report id. Device tool status
    /// tiles are rejected, and unknown types throw.
    /// </summary>
    public virtual AbstractDashboardWidget MakeCustomWidget(ToolControlSystem.Enums.DashboardWidgetTypes widgetType, int? currentLocationIdOverride, int configSetting)
    {
      switch (widgetType)
      {
        case ToolControlSystem.Enums.DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
          return new DevicesWithIssuedToolsVM(mInfo, currentLocationIdOverride);
        case ToolControlSystem.Enums.DashboardWidgetTypes.DeviceStatusList:
          return new DeviceStatusListVM(mInfo, currentLocationIdOverride);
        case ToolControlSystem.Enums.DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
          return new EmployeesWithIssuedToolsVM(mInfo, currentLocationIdOverride);
        case ToolControlSystem.Enums.DashboardWidgetTypes.RecentEvents:
          return new RecentEventsWidgetVM(mInfo, currentLocationIdOverride);
        case ToolControlSystem.Enums.DashboardWidgetTypes.SystemStatus:
          return new SystemStatusWidgetVM(mInfo, currentLocationIdOverride);
        case ToolControlSystem.Enums.DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
          return new WorkLocationsWithIssuedToolsVM(mInfo, currentLocationIdOverride);
        case ToolControlSystem.Enums.DashboardWidgetTypes.WorkLocationStatusList:
          // With no override on a device GUI this tile is pinned to the root location. Otherwise
          // the override, possibly null, is passed through.
          int? retLocId = currentLocationIdOverride;
          if (retLocId == null && mInfo.GuiType.IsDevice())
          {
            retLocId = EventLog.ROOT_LOCATION_ID;
          }
          return new WorkLocationStatusListVM(mInfo, retLocId);
        case ToolControlSystem.Enums.DashboardWidgetTypes.CustomReport:
          return new CustomReportWidget(mInfo, currentLocationIdOverride, configSetting);
        case ToolControlSystem.Enums.DashboardWidgetTypes.DeviceToolStatus:
          throw new NotSupportedException(widgetType.ToString());
        default:
          throw new NotImplementedException(widgetType.ToString());
      }
    }

    /// <summary>
    /// Only CustomReport returns true, and it is the only tile here that overrides
    /// LaunchConfiguration. Undefined returns false, although MakeCustomWidget would throw for it
    /// through its default case.
    /// </summary>
    public static bool NewWidgetRequiresConfiguration(ToolControlSystem.Enums.DashboardWidgetTypes widgetType)
    {
      switch (widgetType)
      {
        case ToolControlSystem.Enums.DashboardWidgetTypes.Undefined:
        case ToolControlSystem.Enums.DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
        case ToolControlSystem.Enums.DashboardWidgetTypes.DeviceStatusList:
        case ToolControlSystem.Enums.DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
        case ToolControlSystem.Enums.DashboardWidgetTypes.RecentEvents:
        case ToolControlSystem.Enums.DashboardWidgetTypes.SystemStatus:
        case ToolControlSystem.Enums.DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
        case ToolControlSystem.Enums.DashboardWidgetTypes.WorkLocationStatusList:
          return false;
        case ToolControlSystem.Enums.DashboardWidgetTypes.CustomReport:
          return true;
        case ToolControlSystem.Enums.DashboardWidgetTypes.DeviceToolStatus:
          return false;
        default:
          throw new NotImplementedException($"{nameof(NewWidgetRequiresConfiguration)} not implemented for {widgetType}");
      }
    }
  }

  public abstract class AbstractDashboardWidget : NotifyPropertyChangedBase, IDashboardWidget, IDisposable
  {
    protected IDisplayManagerInfo mInfo;
    protected int? mCurrentLocationIdOverride;
    /// <summary>
    /// The override wins, then the current location's id, then -1. Example: override null and no
    /// current location gives -1.
    /// </summary>
    protected int CurrentLocationId => mCurrentLocationIdOverride ?? mInfo.CurrentLocation?.Id ?? -1;

    public abstract void Refresh(System.Data.Common.DbConnection dbConnection, IssuedToolTempDb issuedToolTemp);

    public abstract void Dispose();

    /// <summary>
    /// Tiles without configuration report 0; the custom report tile returns its report id.
    /// </summary>
    public virtual int ConfigId => 0;

    protected AbstractDashboardWidget(IDisplayManagerInfo info, int? currentLocationIdOverride)
    {
      mInfo = info;
      mCurrentLocationIdOverride = currentLocationIdOverride;
    }

    /// <summary>
    /// Throws for any tile that doesn't override it; only the custom report tile does so in the
    /// code shown.
    /// </summary>
    public virtual void LaunchConfiguration(bool isPersonalDashboard, Action<bool> callback)
    {
      throw new NotImplementedException();
    }
  }
}
