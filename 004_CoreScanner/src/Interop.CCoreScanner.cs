using System.Runtime.InteropServices;

namespace CoreScanner
{
  /// <summary>
  /// Coclass interface: creating it creates CCoreScannerClass. It carries the default interface's
  /// Guid and adds the scanner events.
  /// </summary>
  [ComImport]
  [Guid("2105896C-2B38-4031-BD0B-7A9C4A39FB93")]
  [CoClass(typeof(CCoreScannerClass))]
  public interface CCoreScanner : ICoreScanner, _ICoreScannerEvents_Event
  {
  }
}
