using Common.EventAggregator.Events;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.ViewModels;
using GuiShared.Device.Login;
using GuiShared.Diagnostics;
using GuiShared.Device.Hardware.EmbeddedDisplay;

namespace GuiShared
{
    /// <summary>
    /// Ideally, any event we need to fire can go in this common library, or in a lower one
    /// </summary>
    public class Events
    {
        /// <summary>
        /// Payload is the overlay view model to show.
        /// </summary>
        public class OverlayRequestEvent : CompositePresentationEvent<AbstractOverlayBaseVM> { }

        /// <summary>
        /// The int payload of these update events is an id, as with the documented events below.
        /// </summary>
        public class UserDefinedFieldUpdateEvent : CompositePresentationEvent<int> { }

        public class WorkOrderWhiteListUpdatedEvent : CompositePresentationEvent<int> { }
        public class UserDefinedFieldCacheRefreshEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that's fired when the presentation layer is unable to connect to / communicate with the Com API
        /// </summary>
        public class ServiceConnectionFaultedEvent : CompositePresentationEvent<object> { }

        /// <summary>
        /// The event that is raised when Employees have been updated.
        /// </summary>
        public class EmployeeUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Locations have been updated.
        /// </summary>
        public class LocationUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Groups have been updated.
        /// </summary>
        public class GroupUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Templates have been updated.
        /// </summary>
        public class TemplateUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Verifications have been updated.
        /// </summary>
        public class VerificationUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Devices have been updated.
        /// </summary>
        public class DeviceUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Tools have been updated.
        /// </summary>
        public class ToolUpdateEvent : CompositePresentationEvent<List<int>> { }

        /// <summary>
        /// The event that is raised when a Pocket has been updated.
        /// </summary>
        public class PocketUpdateEvent : CompositePresentationEvent<int> { }
        /// <summary>
        /// Carries a list of ids so several compartments can be reported in one publish.
        /// </summary>
        public class CompartmentUpdateEvent : CompositePresentationEvent<List<int>> { }

        /// <summary>
        /// The event that is raised when Master Tools have been updated.
        /// </summary>
        public class MasterToolUpdateEvent : CompositePresentationEvent<(List<int> oldToolSchemeIds, List<int> newToolSchemeIds)> { }

        /// <summary>
        /// The event that is raised when Maintenance Types have been updated.
        /// </summary>
        public class MaintenanceTypeUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Units of Measurement have been updated.
        /// </summary>
        public class UnitUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Certifications have been updated.
        /// </summary>
        public class CertificationUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when a StatusType has been updated.
        /// </summary>
        public class StatusTypeUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when a Shift has been updated.
        /// </summary>
        public class ShiftUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when Default Tools have been updated.
        /// </summary>
        public class DefaultToolUpdateEvent : CompositePresentationEvent<List<int>> { }

        /// <summary>
        /// The event that is raised when DeviceInventory have been updated.
        /// </summary>
        public class DeviceInventorySyncEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Fires when a local server is updated in the LocationTreeCanvas.
        /// </summary>
        public class LocalFileServerUpdatedEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when LocationGenerics have been updated.
        /// </summary>
        public class LocationGenericUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Fires when the Location Tree changes.
        /// </summary>
        public class LocationTreeUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Int payload as with the other update events.
        /// </summary>
        public class ProfilesGrantingUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Fires on an update to a profile or adding of a profile. Should be called on updating via the UI or service layer.
        /// </summary>
        public class ProfileUpdateEvent : CompositePresentationEvent<int> { }        

        /// <summary>
        /// The event that is raised when CurrentEmployee is updated.
        /// </summary>
        public class CurrentEmployeeUpdatedEvent : CompositePresentationEvent<WcfEmployee> { }

        /// <summary>
        /// The event that is raised when CurrentLocation is updated.
        /// </summary>
        public class CurrentLocationUpdatedEvent : CompositePresentationEvent<WcfLocation> { }

        /// <summary>
        /// Ideally used to make a service params objects during into being reused by multiple UI interactions.
        /// </summary>
        public class ServiceParametersUpdateEvent : CompositePresentationEvent<WcfServiceParameters> { }

        /// <summary>
        /// Payload is the array of updated event log records itself, not an id.
        /// </summary>
        public class EventUpdateEvent : CompositePresentationEvent<WcfEventLog[]> { }

        public class ReportUpdateEvent : CompositePresentationEvent<int> { }
        public class ScheduledReportUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when a tool maintenance request is updated.
        /// </summary>
        public class ToolMaintenanceUpdateEvent : CompositePresentationEvent<int> { }
        /// <summary>
        /// List payload, unlike the single-id ToolMaintenanceUpdateEvent.
        /// </summary>
        public class MasterMaintenanceUpdateEvent: CompositePresentationEvent<List<int>> { }

        /// <summary>
        /// The event that is raised when a notification request is updated.
        /// </summary>
        public class NotificationUpdateEvent : CompositePresentationEvent<WcfNotificationUpdate> { }

        /// <summary>
        /// Fires when the AuditType record is updated.
        /// </summary>
        public class AuditTypeUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Fires when the Customization record is updated.
        /// </summary>
        public class CustomizationUpdateEvent : CompositePresentationEvent<int> { }
        /// <summary>
        /// No meaningful payload; subscribers treat it as a signal only.
        /// </summary>
        public class CustomizationsRefreshedEvent : CompositePresentationEvent<object> { }

        // Fires when the Automation record is updated.
        public class AutomationUpdateEvent : CompositePresentationEvent<int> { }

        // Fires when the IssueRule record is updated.
        public class IssueRuleUpdateEvent : CompositePresentationEvent<int> { }

        // Fires when the Category record is updated.
        public class CategoryUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The bool payload reports whether the service connection is currently up.
        /// </summary>
        public class ServiceConnectionStatusUpdatedEvent : CompositePresentationEvent<bool> { }

        /// <summary>
        /// The event that is raised when a tool responsibility request is updated.
        /// </summary>
        public class ToolResponsibilityUpdateEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// The event that is raised when a service pending update from com should be paused to be prevented from updating while something is transacting against persistent data, but hasn't gotten the chance to engage the com library's "Upload-and-Hold" yet.
        /// </summary>
        public class ServicePendingUpdatePauseRequestEvent : CompositePresentationEvent<bool> { }

        /// <summary>
        /// Signal-only events with an object payload.
        /// </summary>
        public class BadgeFormatFileDownloaded : CompositePresentationEvent<object> { }

        public class LicenseRefreshedEvent : CompositePresentationEvent<object> { }

        /// <summary>
        /// This event specifies that the device got a response from the service, meaning connection has been re-established.
        /// </summary>
        public class ServiceConnectionPulseEvent : CompositePresentationEvent<bool> { }

        // first arg is a callback that the recipient can describe how to interpret and UI for diagnostic test stuff, second arg is needed to identify if tools should be retrieved in References mode, not PHysical mode.
        public class ServiceDiagnosticsRequestEvent : CompositePresentationEvent<(System.Action<DiagnosticTestMonitor>, ToolStatuses)> { }

        /// <summary>
        /// Payload is the array of updated transfer requests.
        /// </summary>
        public class FileTransferRequestUpdateEvent : CompositePresentationEvent<WcfFileTransferRequest[]> { }

        /// <summary>
        /// Payload says whether subscribers should perform a soft or hard reinitialization.
        /// </summary>
        public class WindowReinitializeRequestEvent : CompositePresentationEvent<ReinitCustomInfo> { }
        /// <summary>
        /// Defaults to a soft reinit unless IsHardReinit is set.
        /// </summary>
        public class ReinitCustomInfo
        {
            /// <summary> SOft Reinit is window.Close -> new(window), useful for starting new reinit. IF set to true, this uses ShowDialog with DialogResult.Retry to hard reinit during force updates </summary> 
            public bool IsHardReinit { get; set; } = false;
        }

        /// <summary>
        /// String payload describes the pending update.
        /// </summary>
        public class SoftwareUpdatePendingEvent : CompositePresentationEvent<string> { }

        /// <summary>
        /// Int payload identifies the drawer whose cached pockets must be discarded.
        /// </summary>
        public class InvalidateCachedPocketsForDrawerDataEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Payload is the requested operating mode.
        /// </summary>
        public class ChangeDeviceOperatingModeEvent : CompositePresentationEvent<DeviceOperatingModes> { }
        /// <summary>
        /// Payload describes the shutdown being requested.
        /// </summary>
        public class ShutdownRequestEvent : CompositePresentationEvent<ShutdownRequestInfo> { }

        /// <summary> For QR Code generated via the com driver layer that need to be mixed with UI code to generate some overlay </summary>
        public class QROverlayRequestEvent : CompositePresentationEvent<(string Key, string Label)> { }

        /// <summary>
        /// Raised with the scan data as it arrives, before ProcessedScanEvent reports its end
        /// state.
        /// </summary>
        public class UserScanReceivedEvent : CompositePresentationEvent<UserScanData> { }
        /// <summary>
        /// Payload is the newly selected language.
        /// </summary>
        public class CultureChangedEvent : CompositePresentationEvent<Languages> { }

        /// <summary> Fired when the Com layer processes and asynchronous UserScan through to some handled end state. </summary>
        public class ProcessedScanEvent : CompositePresentationEvent<UserScanData> { }

        /// <summary> Hack solution to problem of sending an error wakeup up display to behave like a inactive scan timeout... </summary>
        public class UserScanRequestEvent : CompositePresentationEvent<bool> { }
        /// <summary>
        /// Bool payload toggles whether incoming user scans are ignored.
        /// </summary>
        public class UserScanIgnoreEvent : CompositePresentationEvent<bool> { }

        /// <summary>
        /// Used by handlers to impact the current UserScanData object BEING PROCESSED, as well as its relative status in some UI event.
        /// </summary>
        public class UserScanClearDataEvent : CompositePresentationEvent<object> { }

        /// <summary>
        /// Requests playback; SoundStopNagRequestEvent stops a repeating sound for the given file.
        /// </summary>
        public class SoundRequestEvent : CompositePresentationEvent<SoundInfo> { }
        public class SoundStopNagRequestEvent: CompositePresentationEvent<SoundFiles> { }

        /// <summary>
        /// Login lifecycle: LogInStartEvent carries the employee, LogInCompleteEvent the result
        /// data, LogOutCompleteEvent is a signal only.
        /// </summary>
        public class LogInCompleteEvent : CompositePresentationEvent<LogInCompleteData> { }

        public class LogOutCompleteEvent : CompositePresentationEvent<object> { }
        public class LogInScanRouteRequestEvent : CompositePresentationEvent<LogInScanRouteRequest> { }       
        public class LogInStartEvent : CompositePresentationEvent<WcfEmployee> { }

        /// <summary>
        /// Raw battery status on every update; the noteable-change event carries the monitor only
        /// when something significant changed.
        /// </summary>
        public class BatteryStatusUpdatedEvent : CompositePresentationEvent<BatteryControlStatus> { }
        public class BatteryStatusNoteableChangeEvent : CompositePresentationEvent<BatteryStatusMonitor> { }

        /// <summary>
        /// Button presses in, text lines out for the embedded display.
        /// </summary>
        public class EmbeddedDisplayButtonPressEvent : CompositePresentationEvent<EmbeddedDisplayButtons> { }
        public class EmbeddedDisplayUpdateTextEvent : CompositePresentationEvent<string[]> { }

        /// <summary>
        /// Int payload is passed through to the buzzer request as given.
        /// </summary>
        public class BuzzerRequestEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Fired off by the drawer driver trigger hooks to indicate when the lock spontaneously changes state, without the assistance (or maybe knowledge) of the com library.
        /// </summary>
        public class SpontaneousLockStateChangeEvent : CompositePresentationEvent<bool> { }

        /// <summary>
        /// Payload is the screen to navigate to.
        /// </summary>
        public class HotLinkRequestEvent : CompositePresentationEvent<ToolControlSystem.DisplayClasses.HotLinkNavigationInfo> { }

        /// <summary>
        /// Payload is the full printer list after an edit.
        /// </summary>
        public class PrintersUpdateEvent : CompositePresentationEvent<List<Printers.PrinterConfig>> { }

        /// <summary>
        /// Payload is the signature collection the drawer simulator should act out.
        /// </summary>
        public class SimulatorDrawerTrainingInfoEvent : CompositePresentationEvent<DrawerSignatureCollectionModes> { }

        /// <summary>
        /// Payload is the drawer number whose training signatures changed.
        /// </summary>
        public class DrawerTrainingSignaturesUpdatedEvent : CompositePresentationEvent<int> { }

        /// <summary>
        /// Payload is the employee the front door is unlocked for.
        /// </summary>
        public class FrontDoorUnlockRequestEvent : CompositePresentationEvent<WcfEmployee> { }
    }
}
