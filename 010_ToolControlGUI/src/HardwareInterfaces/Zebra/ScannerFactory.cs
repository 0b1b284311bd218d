using System;
using Common.EventAggregator;
using GuiShared;
using ToolControlSystem.Enums;
using static GuiShared.Events;

namespace ToolControlGUI.HardwareInterfaces.Zebra
{
    /// <summary>
    /// Creates the Zebra barcode scanners; creating one throws when the scanner driver is missing.
    /// </summary>
    public static class ScannerFactory
    {
        /// <summary>
        /// A handheld scanner whose barcodes are published as user scans.
        /// </summary>
        public static IDisposable HandheldScanner(IEventAggregator eventAggregator)
        {
            return new Zebra(barcode =>
                eventAggregator.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(barcode, UserScanSources.Zebra)));
        }

        /// <summary>
        /// The drop chute scanner; its barcodes go to the callback only.
        /// </summary>
        public static Zebra DropChuteScanner(Action<string> barcodeCallback)
        {
            return new Zebra(barcodeCallback);
        }
    }
}
