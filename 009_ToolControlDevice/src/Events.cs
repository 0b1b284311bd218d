using System;
using System.Collections.Generic;
using Common.EventAggregator.Events;
using ToolControlDevice.Audit;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;

namespace ToolControlDevice
{
    /// <summary>
    /// Events of the device application, next to the shared GUI events it inherits, so
    /// Events.X names either kind inside ToolControlDevice.
    /// </summary>
    public class Events : GuiShared.Events
    {
        /// <summary>
        /// An audit started (true) or ended (false).
        /// </summary>
        public class AuditStateUpdateEvent : CompositePresentationEvent<AbstractAuditManager.AuditStateUpdate> { }

        /// <summary>
        /// The RFID scan after a door closed is done; the payload tells whether tools changed.
        /// </summary>
        public class RfidHardwareReadyForLogout : CompositePresentationEvent<bool> { }

        /// <summary>
        /// Tools to verify now, the employee shown, and the callback that gets the results.
        /// </summary>
        public class OnDemandConfirmVerificationRequestEvent : CompositePresentationEvent<Tuple<List<ToolDisplay>, int?, Action<List<VerificationRequest>>>> { }

        /// <summary>
        /// Tool detection of a drawer is done (null from devices without drawers).
        /// </summary>
        public class ToolDetectionDataProcessingCompleteEvent : CompositePresentationEvent<ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData> { }

        public class ToolDetectionDataAvailableEvent : CompositePresentationEvent<ToolDetectionSummaryData> { }
    }
}
