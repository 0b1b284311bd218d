/*
 * Declares the creatable COM class for the scanner service. Its methods and events are extern, so
 * the runtime carries each call to the registered COM object instead of running managed code here.
 * The ComSourceInterfaces attribute names the outgoing event interface behind the event members.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace CoreScanner 
{
  /// <summary>
  /// Guid is the class identifier the runtime uses to create the COM object on new. ClassInterface
  /// None means no generated class interface is exposed, so callers reach the object through
  /// ICoreScanner and the other listed interfaces.
  /// </summary>
  [ComImport]
  [Guid("9F8D4F16-0F61-4A38-98B3-1F6F80F11C87")]
  [ComSourceInterfaces("CoreScanner._ICoreScannerEvents\0\0")]
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  [ClassInterface(ClassInterfaceType.None)]
  public class CCoreScannerClass : ICoreScanner, CCoreScanner, _ICoreScannerEvents_Event
  {
    [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
    public virtual extern void Open([In] int appHandle, [In] Array sfTypes, [In] short lengthOfTypes, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
    public virtual extern void Close([In] int appHandle, out int status);

    /// <summary>
    /// GetScanners fills the caller-supplied array in place, which is why it is marked Out and In,
    /// and also returns a count and an XML string, with the outcome in status.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
    public virtual extern void GetScanners(out short numberOfScanners, [Out, In] Array sfScannerIDList, [MarshalAs(UnmanagedType.BStr)] out string outXML, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
    public virtual extern void ExecCommand([In] int opcode, [In, MarshalAs(UnmanagedType.BStr)] ref string inXML, [MarshalAs(UnmanagedType.BStr)] out string outXML, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
    public virtual extern void ExecCommandAsync([In] int opcode, [In, MarshalAs(UnmanagedType.BStr)] ref string inXML, out int status);

    /// <summary>
    /// Scanner events; the runtime routes them to _ICoreScannerEvents_EventProvider.
    /// </summary>
    public virtual extern event _ICoreScannerEvents_ImageEventEventHandler ImageEvent;
    public virtual extern event _ICoreScannerEvents_VideoEventEventHandler VideoEvent;
    public virtual extern event _ICoreScannerEvents_BarcodeEventEventHandler BarcodeEvent;
    public virtual extern event _ICoreScannerEvents_PNPEventEventHandler PNPEvent;
    public virtual extern event _ICoreScannerEvents_CommandResponseEventEventHandler CommandResponseEvent;
    public virtual extern event _ICoreScannerEvents_ScanRMDEventEventHandler ScanRMDEvent;
    public virtual extern event _ICoreScannerEvents_IOEventEventHandler IOEvent;
    public virtual extern event _ICoreScannerEvents_ScannerNotificationEventEventHandler ScannerNotificationEvent;
    public virtual extern event _ICoreScannerEvents_BinaryDataEventEventHandler BinaryDataEvent;
    public virtual extern event _ICoreScannerEvents_ParameterBarcodeEventHandler ParameterBarcode;
  }
}
