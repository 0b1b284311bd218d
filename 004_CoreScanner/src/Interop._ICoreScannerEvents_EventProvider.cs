/*
 * Connects managed event handlers to the scanner's COM connection point. The first add call finds
 * the connection point on the container passed to the constructor; each add then advises a fresh
 * sink helper that carries only its one delegate and records that sink, with its cookie, in a
 * shared list. Each remove call finds the first sink whose delegate of that kind equals the given
 * one and unadvises it, and the connection point is released once the list empties. All of this
 * state is guarded by a lock on the provider instance, and Dispose tears down every remaining
 * sink.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace CoreScanner
{
  internal sealed partial class _ICoreScannerEvents_EventProvider : _ICoreScannerEvents_Event, IDisposable
  {
    /// <summary>
    /// Set once by the constructor and never cleared; Init asks it for the connection point again
    /// after each full teardown.
    /// </summary>
    private IConnectionPointContainer m_ConnectionPointContainer;
    /// <summary>
    /// Sink helpers currently advised, in subscription order. It is null before the first add and
    /// after the last remove or Dispose, so code that reads it first checks it, or the connection
    /// point, for null.
    /// </summary>
    private ArrayList m_aEventSinkHelpers;
    /// <summary>
    /// Null means no sinks are advised; every add tests this field to decide whether Init must run
    /// first.
    /// </summary>
    private IConnectionPoint m_ConnectionPoint;

    /// <summary>
    /// Looks up the connection point for the outgoing event interface and starts an empty sink
    /// list. It runs only under the lock, from an add method, while m_ConnectionPoint is null.
    /// </summary>
    private void Init()
    {
      IConnectionPoint ppCP = null;
      // The GUID built from these bytes is the interface ID passed to FindConnectionPoint;
      // changing any byte would ask the container for a different event interface.
      Guid guid = new Guid(new byte[16]
      {
        139,
        61,
        30,
        152,
        86,
        199,
        149,
        65,
        167,
        2,
        241,
        152,
        150,
        80,
        49,
        198
      });
      // If the container has no such connection point, the COM failure surfaces here as an
      // exception. m_ConnectionPoint then stays null, so the next add tries Init again.
      this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out ppCP);
      this.m_ConnectionPoint = ppCP;
      // The list is created along with the connection point, so both become non-null together; the
      // add methods rely on that when they append without a null check.
      this.m_aEventSinkHelpers = new ArrayList();
    }

    /// <summary>
    /// Each subscription gets its own sink and its own Advise call. Adding the same delegate twice
    /// therefore creates two sinks, and it is invoked twice per event until it has been removed
    /// twice.
    /// </summary>
    public void add_ImageEvent(_ICoreScannerEvents_ImageEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        // Monitor.Enter with lockTaken sets the flag only once the lock is held, so the finally
        // block releases the lock only when it was actually acquired.
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        // The sink is advised before its delegate is stored. An event delivered in that gap
        // reaches a sink whose delegate is still null, and the sink's null check drops it.
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        // The cookie is kept on the sink itself; remove and Dispose read it from there to pass to
        // Unadvise.
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_ImageEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Searches the list from the start and removes only the first sink whose image delegate equals
    /// oldDelegate; sinks for other events have a null image delegate and are skipped. Example:
    /// with sinks [barcode d1, image d2], removing d2 skips index 0 (null), matches index 1,
    /// removes and unadvises it, and keeps the connection point because count was 2.
    /// </summary>
    public void remove_ImageEvent(_ICoreScannerEvents_ImageEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        // A null list means nothing is subscribed, so the removal does nothing; a delegate that
        // matches no sink also does nothing.
        if (this.m_aEventSinkHelpers != null)
        {
          // count is read before RemoveAt, so it still holds the size the list had before this
          // removal.
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_ImageEventEventHandler imageEventDelegate = aEventSinkHelper.m_ImageEventDelegate;
            if (imageEventDelegate != null && imageEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              // A count of 1 means the sink just removed was the last one. The connection point is
              // released and both fields go null, so the next add runs Init again.
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              // Leaving the loop right after RemoveAt matters: the list is now one shorter than
              // count, so continuing could index past its end.
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Same pattern as the image subscription, with the delegate stored in the sink's video field.
    /// With several kinds of handlers subscribed, every sink receives every event from the
    /// connection point, and only the sink whose matching field is set acts on it.
    /// </summary>
    public void add_VideoEvent(_ICoreScannerEvents_VideoEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        // If Advise throws, the exception propagates after the lock is released and the sink never
        // enters the list, so there is nothing to unadvise later.
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_VideoEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Matching uses delegate equality, so the handler passed here must have the same target and
    /// method as the one added. A separately created instance of an identical capturing lambda may
    /// not match.
    /// </summary>
    public void remove_VideoEvent(_ICoreScannerEvents_VideoEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_VideoEventEventHandler videoEventDelegate = aEventSinkHelper.m_VideoEventDelegate;
            if (videoEventDelegate != null && videoEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              // Unadvise is issued before the release below because it needs the still-live
              // connection point.
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Barcode handlers go through the same lazy Init path, so a barcode subscription alone is
    /// enough to open the connection point.
    /// </summary>
    public void add_BarcodeEvent(_ICoreScannerEvents_BarcodeEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_BarcodeEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Only the barcode field is compared; a delegate registered for another event kind is never
    /// removed here, even if it is the same object.
    /// </summary>
    public void remove_BarcodeEvent(_ICoreScannerEvents_BarcodeEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_BarcodeEventEventHandler barcodeEventDelegate = aEventSinkHelper.m_BarcodeEventDelegate;
            if (barcodeEventDelegate != null && barcodeEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              // The emptying check uses the count read earlier, not the current list size, which
              // is zero at this point in that case.
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// PnP handlers get their own sink like every other kind, so their place in the list follows
    /// the order of add calls across all event kinds.
    /// </summary>
    public void add_PNPEvent(_ICoreScannerEvents_PNPEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_PNPEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removing a PnP handler may be what empties the list, in which case it also releases the
    /// shared connection point used by every other event kind.
    /// </summary>
    public void remove_PNPEvent(_ICoreScannerEvents_PNPEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_PNPEventEventHandler pnpEventDelegate = aEventSinkHelper.m_PNPEventDelegate;
            if (pnpEventDelegate != null && pnpEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                // ReleaseComObject drops the runtime's reference to the connection point, so the
                // field must not be used again until Init replaces it.
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Stores the handler in the sink's command response field; once advised, that sink forwards
    /// only command response calls.
    /// </summary>
    public void add_CommandResponseEvent(_ICoreScannerEvents_CommandResponseEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_CommandResponseEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Finds the handler by its command response field only, in list order, and removes at most one
    /// sink per call.
    /// </summary>
    public void remove_CommandResponseEvent(_ICoreScannerEvents_CommandResponseEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_CommandResponseEventEventHandler commandTesponseEventDelegate = aEventSinkHelper.m_CommandResponseEventDelegate;
            if (commandTesponseEventDelegate != null && commandTesponseEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// ScanRMD handlers follow the same add path. The lock covers Init, Advise and the list append,
    /// so concurrent adds cannot both run Init or append to a list that is being replaced.
    /// </summary>
    public void add_ScanRMDEvent(_ICoreScannerEvents_ScanRMDEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_ScanRMDEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removal for ScanRMD handlers; a second remove of the same delegate after the last sink is
    /// gone finds a null list and does nothing.
    /// </summary>
    public void remove_ScanRMDEvent(_ICoreScannerEvents_ScanRMDEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_ScanRMDEventEventHandler scanRmdEventDelegate = aEventSinkHelper.m_ScanRMDEventDelegate;
            if (scanRmdEventDelegate != null && scanRmdEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Stores an IO handler, whose sink passes a single byte of data per event.
    /// </summary>
    public void add_IOEvent(_ICoreScannerEvents_IOEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_IOEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removes the first sink that carries an equal IO handler; the other sinks keep their cookies
    /// unchanged.
    /// </summary>
    public void remove_IOEvent(_ICoreScannerEvents_IOEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_IOEventEventHandler ioEventDelegate = aEventSinkHelper.m_IOEventDelegate;
            if (ioEventDelegate != null && ioEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Each notification handler is advised as its own sink, costing one Advise call and one list
    /// entry.
    /// </summary>
    public void add_ScannerNotificationEvent(_ICoreScannerEvents_ScannerNotificationEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_ScannerNotificationEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// The same first-match removal, applied to the notification field.
    /// </summary>
    public void remove_ScannerNotificationEvent(_ICoreScannerEvents_ScannerNotificationEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_ScannerNotificationEventEventHandler notificationEventDelegate = aEventSinkHelper.m_ScannerNotificationEventDelegate;
            if (notificationEventDelegate != null && notificationEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Binary data handlers are held in their own sink field, apart from image handlers, even
    /// though the two share a signature.
    /// </summary>
    public void add_BinaryDataEvent(_ICoreScannerEvents_BinaryDataEventEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_BinaryDataEventDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// This removal compares against the binary data field only, so an image handler equal to
    /// oldDelegate is left in place.
    /// </summary>
    public void remove_BinaryDataEvent(_ICoreScannerEvents_BinaryDataEventEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_BinaryDataEventEventHandler binaryDataEventDelegate = aEventSinkHelper.m_BinaryDataEventDelegate;
            if (binaryDataEventDelegate != null && binaryDataEventDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Last of the ten add methods. All of them share the lock on this instance with Dispose, so a
    /// subscription cannot interleave with teardown.
    /// </summary>
    public void add_ParameterBarcode(_ICoreScannerEvents_ParameterBarcodeEventHandler newDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_ConnectionPoint == null)
          this.Init();
        _ICoreScannerEvents_SinkHelper scannerEventsSinkHelper = new _ICoreScannerEvents_SinkHelper();
        int pdwCookie = 0;
        this.m_ConnectionPoint.Advise(scannerEventsSinkHelper, out pdwCookie);
        scannerEventsSinkHelper.m_dwCookie = pdwCookie;
        scannerEventsSinkHelper.m_ParameterBarcodeDelegate = newDelegate;
        this.m_aEventSinkHelpers.Add(scannerEventsSinkHelper);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Removal mirrors the others; once it empties the list, m_ConnectionPoint is null and Dispose
    /// has nothing left to release.
    /// </summary>
    public void remove_ParameterBarcode(_ICoreScannerEvents_ParameterBarcodeEventHandler oldDelegate)
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        if (this.m_aEventSinkHelpers != null)
        {
          int count = this.m_aEventSinkHelpers.Count;
          for (int index = 0; index < count; ++index)
          {
            _ICoreScannerEvents_SinkHelper aEventSinkHelper = (_ICoreScannerEvents_SinkHelper) this.m_aEventSinkHelpers[index];
            _ICoreScannerEvents_ParameterBarcodeEventHandler parameterBarcodeDelegate = aEventSinkHelper.m_ParameterBarcodeDelegate;
            if (parameterBarcodeDelegate != null && parameterBarcodeDelegate.Equals(oldDelegate))
            {
              this.m_aEventSinkHelpers.RemoveAt(index);
              this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
              if (count == 1)
              {
                Marshal.ReleaseComObject(m_ConnectionPoint);
                this.m_ConnectionPoint = null;
                this.m_aEventSinkHelpers = null;
                break;
              }
              break;
            }
          }
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Only stores the container; no COM call is made until the first add. A container that is not
    /// an IConnectionPointContainer throws InvalidCastException here.
    /// </summary>
    public _ICoreScannerEvents_EventProvider(object container)
    {
      this.m_ConnectionPointContainer = (IConnectionPointContainer) container;
    }

    /// <summary>
    /// Unadvises every sink and releases the connection point, as the generated finalizer did
    /// (C# cannot call Finalize directly). A later add connects again.
    /// </summary>
    public void Dispose()
    {
      bool lockTaken = false;
      try
      {
        Monitor.Enter(this, ref lockTaken);
        // When m_ConnectionPoint is null there are no sinks, so Dispose only suppresses
        // finalization, and calling it twice is harmless.
        if (this.m_ConnectionPoint != null)
        {
          // Each remaining sink is unadvised by its stored cookie before the connection point
          // itself is released.
          foreach (_ICoreScannerEvents_SinkHelper aEventSinkHelper in this.m_aEventSinkHelpers)
            this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
          Marshal.ReleaseComObject(m_ConnectionPoint);
          this.m_ConnectionPoint = null;
          this.m_aEventSinkHelpers = null;
        }
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(this);
      }
      // Called outside the lock, after teardown, so the runtime skips finalization for this
      // instance.
      GC.SuppressFinalize(this);
    }
  }
}
