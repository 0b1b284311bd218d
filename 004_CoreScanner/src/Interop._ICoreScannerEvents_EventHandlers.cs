using System.Runtime.InteropServices;

namespace CoreScanner
{
  // One delegate per scanner event, with the signature of the sink helper method that calls it.

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_ImageEventEventHandler(short eventType, int pscanData, short iLength, ref object pImageData, ref string pScanDataLabel);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_VideoEventEventHandler(short eventType, int pscanData, ref object pImageData, ref string pScanDataLabel);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_BarcodeEventEventHandler(short eventType, ref string pscanData);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_PNPEventEventHandler(short eventType, ref string pscanData);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_CommandResponseEventEventHandler(short eventType, ref string pCmdResponse);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_ScanRMDEventEventHandler(short eventType, ref string pscanData);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_IOEventEventHandler(short eventType, byte data);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_ScannerNotificationEventEventHandler(short eventType, ref string pscanData);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_BinaryDataEventEventHandler(short eventType, int pscanData, short iLength, ref object pImageData, ref string pScanDataLabel);

  [ComVisible(false)]
  public delegate void _ICoreScannerEvents_ParameterBarcodeEventHandler(short eventType, int pscanData, short symbologyID, ref object pImageData, ref string pScanDataLabel);
}
