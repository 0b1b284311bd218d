using System.Runtime.InteropServices;

namespace CoreScanner
{
  /// <summary>
  /// Source (sink) dispinterface of the scanner service; the sink helper implements it. Its Guid is
  /// the one the event provider looks up. DispIds follow the declaration order of the sink helper.
  /// </summary>
  [ComImport]
  [Guid("981E3D8B-C756-4195-A702-F198965031C6")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [TypeLibType(TypeLibTypeFlags.FDispatchable)]
  public interface _ICoreScannerEvents
  {
    [DispId(1)]
    void ImageEvent(short eventType, int pscanData, short iLength, [MarshalAs(UnmanagedType.Struct)] ref object pImageData, [MarshalAs(UnmanagedType.BStr)] ref string pScanDataLabel);

    [DispId(2)]
    void VideoEvent(short eventType, int pscanData, [MarshalAs(UnmanagedType.Struct)] ref object pImageData, [MarshalAs(UnmanagedType.BStr)] ref string pScanDataLabel);

    [DispId(3)]
    void BarcodeEvent(short eventType, [MarshalAs(UnmanagedType.BStr)] ref string pscanData);

    [DispId(4)]
    void PNPEvent(short eventType, [MarshalAs(UnmanagedType.BStr)] ref string pscanData);

    [DispId(5)]
    void CommandResponseEvent(short eventType, [MarshalAs(UnmanagedType.BStr)] ref string pCmdResponse);

    [DispId(6)]
    void ScanRMDEvent(short eventType, [MarshalAs(UnmanagedType.BStr)] ref string pscanData);

    [DispId(7)]
    void IOEvent(short eventType, byte data);

    [DispId(8)]
    void ScannerNotificationEvent(short eventType, [MarshalAs(UnmanagedType.BStr)] ref string pscanData);

    [DispId(9)]
    void BinaryDataEvent(short eventType, int pscanData, short iLength, [MarshalAs(UnmanagedType.Struct)] ref object pImageData, [MarshalAs(UnmanagedType.BStr)] ref string pScanDataLabel);

    [DispId(10)]
    void ParameterBarcode(short eventType, int pscanData, short symbologyID, [MarshalAs(UnmanagedType.Struct)] ref object pImageData, [MarshalAs(UnmanagedType.BStr)] ref string pScanDataLabel);
  }
}
