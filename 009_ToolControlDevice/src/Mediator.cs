using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Common;
using Common.EventAggregator;
using Database;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.NewDeviceSetup;
using static GuiShared.Events;
using GuiShared.FileManagement;
using GuiShared.Printers;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using Microsoft.Win32;
using Newtonsoft.Json;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware;
using ToolControlDevice.Login;
using ToolControlDevice.Printer;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlGUI.Tools.MassEdit;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using static ToolControlSystem.Events;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using SupportedPrinterTypes = GuiShared.Printers.SupportedPrinterTypes;

namespace ToolControlDevice {
public class Mediator : AbstractDeviceInfo
{
    #region Members and Properties

    public override bool DeferInitErrorHandling => false;

    public bool CustomerApiEnabled { get; protected set; }

    public ICommand HotLinkCommand { get; }

    private GuiShared.ServiceInterface.DeviceServiceConnectionManager mServiceConnectionManager;
    protected ToolControlGUI.HardwareInterfaces.BarCodeScanProcessor mBarCodeScanProcessor;

    private AndonLightMonitor mAndonLightMonitor;

    // --------------------------------------------------------------------------------

    #endregion

    protected override ILogInScanManager CreateLogInListenerMananager()
    {
        return new LogInScanManager(this, DeviceParameters);
    }

    protected override IStateManager CreateHardwareLayer()
    {
        return DeviceStateManagerFactory.GetHardwareLayer(this);
    }

    protected override AbstractDateChangeMonitor CreateDateChangeMonitor()
    {
        return new DateChangeMonitorWindows(EventManager);
    }

    /// <summary>
    /// While a manager exists but is disconnected, the service accessors return null rather than a
    /// stale proxy; before InitializeSubClass creates the manager they are also null.
    /// </summary>
    public override IAdminClientService ServiceInterface => mServiceConnectionManager is { IsConnected: false } ? null : mServiceConnectionManager?.DeviceService;

    public override IFileStreamService StreamInterface => mServiceConnectionManager is { IsConnected: false } ? null : mServiceConnectionManager?.StreamService;

    public override WcfServiceInfo ServiceInfo => mServiceConnectionManager is { IsConnected: false } ? null : mServiceConnectionManager?.ServiceInfo;

    /// <summary>
    /// Subscriptions made here are removed in Dispose; the license state is read once here so
    /// CustomerApiEnabled is valid before any event arrives.
    /// </summary>
    public Mediator(DeviceInitializerResults initResults) : base(initResults)
    {
        // Call update at this point to ensure all three printers are in the 'PrinterRemovedList'.
        DevicePrintersEditorVM.UpdatePrintersList(DeviceParameters, Printers);

        // Monitor changes to printers
        EventManager.GetEvent<PrintersUpdateEvent>().Subscribe(OnPrintersUpdated);

        // Runs before the date and license events are subscribed, so the first value comes from
        // this call alone.
        RefreshCustomerApiIsLicensed();

        EventManager.GetEvent<DateChangedEvent>().Subscribe(OnDateChanged);
        EventManager.GetEvent<LicenseRefreshedEvent>().Subscribe(OnLicenseRefreshed);

        // A standard overlay's QR button asks for its text to be shown as a QR code.
        EventManager.GetEvent<QROverlayRequestEvent>().Subscribe(OnQROverlayRequested);

        SoundManager?.ChangeNagSetting(DeviceConfig.AudioAlertLevel == AudioAlertLevel.Continuous);

        // Only the tool crib card gets the attendant image; if the resource lookup yields no
        // BitmapImage the card falls back to null, as for other GUI types.
        CurrentEmployeeIdCardVM = GuiType == GuiTypes.ToolCrib
            ? new EmployeeIdCardVM(this, Application.Current?.FindResource("Attendant_Image") as BitmapImage)
            : new EmployeeIdCardVM(this, null);

        SessionEmployeeIdCardVM = new EmployeeIdCardVM(this, null);

        LocationIdCardVM = new WorkLocationIdCardVM(this);
        DeviceLocationIdCard = new WorkLocationIdCardVM(this);

        // CanExecute is always true; filtering of unusable payloads happens inside HotLinkExecute.
        HotLinkCommand = new AdvancedCommand(ErrorHandlerFactory, ConditionLocations.Device_HotLinkCommandExecute, HandlerType.DisplayOverlay_Background, true)
        {
            CanExecuteDelegate = x => HotLinkCanExecute(),
            ExecuteDelegate = HotLinkExecute
        };

        // SystemEvents holds a static reference to this handler, so Dispose must detach it or the
        // instance stays reachable.
        SystemEvents.SessionEnding += OnWindowsSessionEnding;
    }

    /// <summary>
    /// An active recovery file takes priority over the normal per-GUI-type setup; any failure
    /// reading it falls through to the normal setup.
    /// </summary>
    protected override AbstractNewDeviceSetup GetNewDeviceSetupManager()
    {
        try
        {
            DeviceRecoveryInfo recoveryInfo = DeviceRecoveryInfo.GetFromFile();
            if (recoveryInfo is { DeviceRecoveryIsActive: true })
            {
                return new NewDeviceSetupDbRecover(this, recoveryInfo, new NewDeviceSetupFrameworkBuilder(this));
            }
        }
        catch (Exception e)
        {
            Log.Write(e); // Don't throw error if file read error. Just run normal queries.
        }

        return GetNewDeviceSetupForGuiType(GuiType, this);
    }

     /// <summary>
    /// This method is static to be called by methods outside of this class.
    /// </summary>
    /// <param name="guiType"></param>
    /// <param name="deviceInfo"></param>
    /// <returns></returns>
    internal static AbstractNewDeviceSetup GetNewDeviceSetupForGuiType(GuiTypes guiType, AbstractDeviceInfo deviceInfo)
    {
        // AdminClient, ServiceConfig and KeylessEntry have no device setup and throw
        // NotSupportedException; any GUI type not listed throws NotImplementedException.
        switch (guiType)
        {
            case GuiTypes.ToolCrib:
                return new ToolCribManager.NewDeviceSetupToolCrib(deviceInfo);
            case GuiTypes.Device:
                return new NewDeviceSetupToolboxLocker(deviceInfo);
            case GuiTypes.LockerHub:
                return new NewDeviceSetupLockerHub(deviceInfo);
            case GuiTypes.Portal:
            case GuiTypes.RotaryTambour:
                return new NewDeviceSetupPortal(deviceInfo);
            case GuiTypes.AdminClient:
            case GuiTypes.ServiceConfig:
            case GuiTypes.KeylessEntry:
                throw new NotSupportedException();
            default:
                throw new NotImplementedException();
        }
    }

    // ----------------------------------------------------------------------------
    protected override string GetProcessorInfoForDeviceDb()
    {
        // Microsoft GetValue processor info query causes operations issues for T-100.  It appears to be very resource intensive. Replace with WMI query
        try
        {
            // Despite the variable names, both values come from the BaseBoard WMI class, giving
            // "Manufacturer Product".
            string cpu = WmiHelper.RunQuery("BaseBoard", "Product");
            string cpuM = WmiHelper.RunQuery("BaseBoard", "Manufacturer");
            if (cpu != null && cpuM != null)
            {
                return cpuM + " " + cpu;
            }

            // When only one value is missing, the product alone is returned, which may itself be
            // null.
            return cpu;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }

        return null;
    }

    /// <summary>
    /// Order matters: parameters must be rewritten from the new configs before the Printers list is
    /// rebuilt from those parameters.
    /// </summary>
    private void OnPrintersUpdated(List<PrinterConfig> printers)
    {
        DevicePrintersEditorVM.UpdateDeviceParameters(printers, DeviceParameters);
        DevicePrintersEditorVM.UpdatePrintersList(DeviceParameters, Printers); // Call to populate new printer to "RemovedPrinters" list in the DeviceParameters
    }

    private void OnLicenseRefreshed(object obj)
    {
        RefreshCustomerApiIsLicensed();
    }

    private void OnQROverlayRequested((string Key, string Label) request)
    {
        new QROverlayVM(request.Key, request.Label, this).Launch();
    }

    /// <summary>
    /// Called after the constructor, so the service connection, andon monitor and scan processor do
    /// not exist while the constructor runs.
    /// </summary>
    protected override void InitializeSubClass()
    {
        // Moved service connection manager from abstract device to client exe.  Because the server database location
        // is now located in the bin folder associated with the client exe.  We don't want the server exe running from the device exe's 
        // bin folder.
        mServiceConnectionManager = new DeviceServiceConnectionManager(DeviceParameters.SerialNumber, DeviceParameters.ServiceConnectionParams, this, new ServiceConnectorFramework(), new TimeSyncerFramework());

        mAndonLightMonitor = new AndonLightMonitor(this, DeviceLocation.Id);
        mAndonLightMonitor.Init();

        // The scan processor is created only for GUI types that support it; Dispose and other
        // users must allow it to be null.
        if (GuiType.SupportsBarCodeScanProcess())
        {
            mBarCodeScanProcessor = new BarCodeScanProcessor(this, DeviceLocation.Id);
        }
    }

    /// <summary>
    /// Each owned component is disposed and nulled once, so a second Dispose call skips them.
    /// </summary>
    public override void Dispose()
    {
        SystemEvents.SessionEnding -= OnWindowsSessionEnding;

        if (mBarCodeScanProcessor is not null)
        {
            mBarCodeScanProcessor.Dispose();
            mBarCodeScanProcessor = null;
        }

        if (mServiceConnectionManager is not null)
        {
            mServiceConnectionManager.Dispose();
            mServiceConnectionManager = null;
        }

        if (mAndonLightMonitor is not null)
        {
            mAndonLightMonitor.Dispose();
            mAndonLightMonitor = null;
        }

        EventManager.GetEvent<PrintersUpdateEvent>().Unsubscribe(OnPrintersUpdated);
        EventManager.GetEvent<DateChangedEvent>().Unsubscribe(OnDateChanged);
        EventManager.GetEvent<LicenseRefreshedEvent>().Unsubscribe(OnLicenseRefreshed);
        EventManager.GetEvent<QROverlayRequestEvent>().Unsubscribe(OnQROverlayRequested);

        base.Dispose();
    }

    private void OnDateChanged(object obj)
    {
        RefreshCustomerApiIsLicensed();
    }

    protected override void AddLogRolloverDetails(StringBuilder logInfo)
    {
        base.AddLogRolloverDetails(logInfo);
        // A missing manager is reported as NOT CONNECTED.
        logInfo.AppendLine("Service " + (mServiceConnectionManager?.IsConnected ?? false ? "CONNECTED" : "NOT CONNECTED"));
    }

    protected override IShutdownHandler GetShutdownHandler(ShutdownRequestInfo shutdownRequest)
    {
        return new ShutdownHandlerFramework(this, shutdownRequest);
    }

    /// <summary>
    /// Any failure to read the license leaves the API disabled; a missing config file is logged at
    /// debug level only, since this runs on every date change and license refresh.
    /// </summary>
    private void RefreshCustomerApiIsLicensed()
    {
        bool prevEnable = CustomerApiEnabled;
        var customerApiEnabled = false;
        try
        {
            customerApiEnabled = new LicenseGetter(null, GuiType).LicenseInfo?.CustomerApiEnabled ?? false;
        }
        catch (ToolControlException e)
        {
            // May be causing performance issues
            if (e.Condition.Condition == ConditionCodes.Device_Parse_ConfigFile)
            {
                Log.Write(Log.Type.Debug, "No license file found");
            }
            else 
            {
                Log.Write(e);
            }
        }
        catch (Exception e)
        {
            Log.Write(e);
        }

        // Logs the transition only when the value actually changes, otherwise a plain refresh
        // note.
        if (prevEnable != customerApiEnabled)
        {
            Log.Write($"Licensed Customer API Enabled changed to {customerApiEnabled}");
        }
        else
        {
            Log.Write("License refreshed");
        }

        CustomerApiEnabled = customerApiEnabled;
    }

    private bool HotLinkCanExecute()
    {
        return true;
    }

    /// <summary>
    /// An edit operation, if present, runs before navigation; a payload with an edit but no
    /// navigation still performs the edit, then logs the null request.
    /// </summary>
    private void HotLinkExecute(object data)
    {
        if (data is not HotLinkCommandData hotLinkCommandData)
        {
            return;
        }

        if (hotLinkCommandData.EditOperation is not null)
        {
            var updater = MassToolEditFactory.GetHotLinkMassToolEditUpdater(hotLinkCommandData.EditOperation, this, DeviceLocation.Id);
            updater.Launch();
            updater.Execute();
        }

        if (hotLinkCommandData.NavigationOperation is null)
        {
            Log.Write("Ignoring null hot link request");
            return;
        }

        var nav = hotLinkCommandData.NavigationOperation;
        Log.Write(nav.LogInfo());
        switch (nav.Type)
        {
            // These target types are accepted and logged but do nothing on this device.
            case HotLinkTargetTypes.LocationsTab:
            case HotLinkTargetTypes.GroupsTab:
            case HotLinkTargetTypes.ToolsTab:
            case HotLinkTargetTypes.EmployeesTab:
            case HotLinkTargetTypes.HistoryTabForensics:
            case HotLinkTargetTypes.ToolsTabMaintenanceSubTab:
                break;
            case HotLinkTargetTypes.ToolsOverlay:
                new CommitToolOverlayVM(this, CurrentEmployee, nav.Id).Launch();
                break;
            case HotLinkTargetTypes.PersonalToolsOverlay:
                var personalToolsEditorVm = PersonalToolsEditorVM.LoadDataFromService(this, nav.Id);
                if (personalToolsEditorVm is null)
                {
                    new MessageOverlayVM(GUIStrings.ItemNotFound, this, null, 0, false, false).Launch();
                    break;
                }

                personalToolsEditorVm.LaunchInOverlay();
                break;
            case HotLinkTargetTypes.EmployeeSignature:

                // A navigation that is not an employee signature link passes -1 as the device id.
                new SignaturePadVM(this, (nav as EmployeeSignatureHotLinkNavigationInfo)?.DeviceId ?? -1, nav.Id).Launch();
                break;
            case HotLinkTargetTypes.IssuedToolCustodyTransferFromEmployee:
                var transferVm = new CustodyBulkTransferVM(this, null, null, DeviceLocation.Id);
                transferVm.Launch();
                // The navigation object itself is handed over as the screen object, so Transfer
                // links must carry a type implementing IScreenObject or this cast throws.
                transferVm.TransferCustody(nav);
                break;
            case HotLinkTargetTypes.ToolQuantityUpdate:
                FullToolQuantityUpdateLauncher.Launch(this, nav.Id, DeviceLocation.Id);
                break;
            default:
                // New target types must be added here explicitly or the command throws.
                throw new NotImplementedException($"TargetType {nav.Type} not implemented");
        }
    }


    /// <summary>
    /// Event handler for session ending message.
    /// Forces a shutdown to run.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnWindowsSessionEnding(object sender, SessionEndingEventArgs e)
    {
        Log.Write($"Received windows session ending message, reason = {e.Reason}");
        // Cancelling keeps Windows from ending the process abruptly; the application's own
        // shutdown path runs on a background task instead.
        e.Cancel = true; // don't want to kill ourselves here just force a shutdown
        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => OnShutdownRequest(new ShutdownRequestInfo(ShutdownTypes.WindowsSessionEnding, "Windows session ending", false)));
    }
}

/// <summary>
/// This is a wrapper to upcast a reference of the mediator so that it can be strongly typed in the calling classes.
/// An interface type will not work since it must contain all interfaces using DataContext. Upcasted mediator can be accessed thru
/// a dependency on the display object(DataContext Property). This class will also have a means of identifying the GUI type to choose the
/// correct resource, etc.
/// 
/// This mediator specific to certain GUI types (gui and hardware interface)
/// </summary>
/// <typeparam name="T_HARDWARE">This exposes specific hardware to the client GUI.</typeparam>
public class Mediator<T_HARDWARE> : Mediator where T_HARDWARE : class, IStateManager
{
    /// <summary>
    /// This type makes it clear that a type of mediator will be expected to derive from abstract mediator. This will be useful
    /// for exposing the StateManager property to readers.
    /// </summary>
    public Mediator(DeviceInitializerResults initResults) : base(initResults)
    {
    }

    /// <summary>
    /// Exposes state manager (specific implementation).
    /// </summary>
    public T_HARDWARE SpecificHardware => HardwareLayer as T_HARDWARE;

    /// <summary>
    /// The property-changed notification is raised before the base creates the service and monitor,
    /// so bindings to SpecificHardware see the hardware layer first.
    /// </summary>
    protected override void InitializeSubClass()
    {
        // Added because mediator is constructed before hw state manager. Force the property changed for hw state manager.
        OnPropertyChanged(nameof(SpecificHardware));
        base.InitializeSubClass();
    }
}
}
