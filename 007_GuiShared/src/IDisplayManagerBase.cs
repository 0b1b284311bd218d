/*
 * Declares the core contract of a GUI display manager. It covers the selected language and the
 * shared factories for error handlers, commands and observable collections. It also exposes the
 * event aggregator, the service interface and wrapper, the database connection string, and the
 * current employee, location and service info. Further members report the GUI and application
 * type, login state, printers, the embedded display, QR support, overlay visibility and resource
 * lookup.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common.EventAggregator;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.GuiUpdaters;
using GuiShared.Printers;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public interface IDisplayManagerBase : IStreamingInfo
    {
        Languages SelectedLanguage { get; }

        IErrorHandlerFactory ErrorHandlerFactory { get; }
        IEventAggregator EventManager { get; }
        ICommandFactory CommandFactory { get; }
        IObservableCollectionFactory ObservableCollectionFactory { get; }

        IAdminClientService ServiceInterface { get; }
        DbConnectionStringBuilder DbConnectionString { get; }

        WcfEmployee CurrentEmployee { get; }
        WcfLocation CurrentLocation { get; }
        WcfServiceInfo ServiceInfo { get; }
        EventLogInfo EventInfo { get; }
        GuiTypes GuiType { get; }
        ApplicationTypes ApplicationType { get; }
        bool IsEmployeeLoggedIn { get; }
        string SystemIdentifier { get; }
        UserDefinedFieldCacheManager UserDefinedFieldCache { get; }
        ServiceInterface.ServiceOperationWrapper ServiceWrapper { get; }
        /// <summary>
        /// The optional ignoredOverlay, null by default, names one overlay to leave out of the
        /// check.
        /// </summary>
        bool IsOverlayShowing(AbstractOverlayBaseVM ignoredOverlay = null);
        List<PrinterConfig> Printers { get; }
        IAbstractIdCard<WcfEmployee> CurrentEmployeeIdCardVM { get; }
        IEmbeddedDisplayManager EmbeddedDisplay { get; }
        bool CanDisplayQrCodes { get; }

        object GetResource(string resourceName);
    }
}
