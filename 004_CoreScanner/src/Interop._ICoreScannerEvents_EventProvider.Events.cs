namespace CoreScanner
{
  /// <summary>
  /// The events of _ICoreScannerEvents_Event, each passed to its add_/remove_ method in the other
  /// part of this class.
  /// </summary>
  internal sealed partial class _ICoreScannerEvents_EventProvider
  {
    event _ICoreScannerEvents_ImageEventEventHandler _ICoreScannerEvents_Event.ImageEvent
    {
      add { this.add_ImageEvent(value); }
      remove { this.remove_ImageEvent(value); }
    }

    event _ICoreScannerEvents_VideoEventEventHandler _ICoreScannerEvents_Event.VideoEvent
    {
      add { this.add_VideoEvent(value); }
      remove { this.remove_VideoEvent(value); }
    }

    event _ICoreScannerEvents_BarcodeEventEventHandler _ICoreScannerEvents_Event.BarcodeEvent
    {
      add { this.add_BarcodeEvent(value); }
      remove { this.remove_BarcodeEvent(value); }
    }

    event _ICoreScannerEvents_PNPEventEventHandler _ICoreScannerEvents_Event.PNPEvent
    {
      add { this.add_PNPEvent(value); }
      remove { this.remove_PNPEvent(value); }
    }

    event _ICoreScannerEvents_CommandResponseEventEventHandler _ICoreScannerEvents_Event.CommandResponseEvent
    {
      add { this.add_CommandResponseEvent(value); }
      remove { this.remove_CommandResponseEvent(value); }
    }

    event _ICoreScannerEvents_ScanRMDEventEventHandler _ICoreScannerEvents_Event.ScanRMDEvent
    {
      add { this.add_ScanRMDEvent(value); }
      remove { this.remove_ScanRMDEvent(value); }
    }

    event _ICoreScannerEvents_IOEventEventHandler _ICoreScannerEvents_Event.IOEvent
    {
      add { this.add_IOEvent(value); }
      remove { this.remove_IOEvent(value); }
    }

    event _ICoreScannerEvents_ScannerNotificationEventEventHandler _ICoreScannerEvents_Event.ScannerNotificationEvent
    {
      add { this.add_ScannerNotificationEvent(value); }
      remove { this.remove_ScannerNotificationEvent(value); }
    }

    event _ICoreScannerEvents_BinaryDataEventEventHandler _ICoreScannerEvents_Event.BinaryDataEvent
    {
      add { this.add_BinaryDataEvent(value); }
      remove { this.remove_BinaryDataEvent(value); }
    }

    event _ICoreScannerEvents_ParameterBarcodeEventHandler _ICoreScannerEvents_Event.ParameterBarcode
    {
      add { this.add_ParameterBarcode(value); }
      remove { this.remove_ParameterBarcode(value); }
    }
  }
}
