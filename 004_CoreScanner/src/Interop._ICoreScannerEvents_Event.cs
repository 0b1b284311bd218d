using System.Runtime.InteropServices;

namespace CoreScanner
{
  /// <summary>
  /// The scanner events as .NET events. The runtime routes them to the event provider, which
  /// advises one sink helper per added handler.
  /// </summary>
  [ComEventInterface(typeof(_ICoreScannerEvents), typeof(_ICoreScannerEvents_EventProvider))]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  [ComVisible(false)]
  public interface _ICoreScannerEvents_Event
  {
    event _ICoreScannerEvents_ImageEventEventHandler ImageEvent;
    event _ICoreScannerEvents_VideoEventEventHandler VideoEvent;
    event _ICoreScannerEvents_BarcodeEventEventHandler BarcodeEvent;
    event _ICoreScannerEvents_PNPEventEventHandler PNPEvent;
    event _ICoreScannerEvents_CommandResponseEventEventHandler CommandResponseEvent;
    event _ICoreScannerEvents_ScanRMDEventEventHandler ScanRMDEvent;
    event _ICoreScannerEvents_IOEventEventHandler IOEvent;
    event _ICoreScannerEvents_ScannerNotificationEventEventHandler ScannerNotificationEvent;
    event _ICoreScannerEvents_BinaryDataEventEventHandler BinaryDataEvent;
    event _ICoreScannerEvents_ParameterBarcodeEventHandler ParameterBarcode;
  }
}
