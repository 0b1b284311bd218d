/*
 * Declares the dual, dispatch-capable COM interface for the scanner service. Each of its five
 * methods reports an integer status through an out parameter instead of a return value, and the
 * creatable class in the next file implements it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace CoreScanner
{
  [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
  [Guid("2105896C-2B38-4031-BD0B-7A9C4A39FB93")]
  [ComImport]
  public interface ICoreScanner
  {
    /// <summary>
    /// DispId values tie each method to its dispatch number, and the class in the next file repeats
    /// the same numbers for the same methods.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
    void Open([In] int appHandle, [In] Array sfTypes, [In] short lengthOfTypes, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
    void Close([In] int appHandle, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
    void GetScanners(out short numberOfScanners, [Out, In] Array sfScannerIDList, [MarshalAs(UnmanagedType.BStr)] out string outXML, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
    void ExecCommand([In] int opcode, [MarshalAs(UnmanagedType.BStr), In] ref string inXML, [MarshalAs(UnmanagedType.BStr)] out string outXML, out int status);

    [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
    void ExecCommandAsync([In] int opcode, [MarshalAs(UnmanagedType.BStr), In] ref string inXML, out int status);
  }
}
