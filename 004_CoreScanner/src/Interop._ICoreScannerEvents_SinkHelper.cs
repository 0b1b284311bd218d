/*
 * Receives event calls from the scanner's connection point and forwards each one to a single
 * stored delegate. The event provider creates one instance per subscription, advises it, sets one
 * delegate field and keeps the returned cookie here for the later Unadvise. Any other event that
 * reaches that instance finds a null delegate and returns without effect.
 */
using System.Runtime.InteropServices;

namespace CoreScanner
{
  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FHidden)]
  public sealed class _ICoreScannerEvents_SinkHelper : _ICoreScannerEvents
  {
    /// <summary>
    /// The provider sets one of these delegate fields per instance; the rest stay null, which the
    /// event methods treat as having no subscriber.
    /// </summary>
    public _ICoreScannerEvents_ImageEventEventHandler m_ImageEventDelegate;
    public _ICoreScannerEvents_VideoEventEventHandler m_VideoEventDelegate;
    public _ICoreScannerEvents_BarcodeEventEventHandler m_BarcodeEventDelegate;
    public _ICoreScannerEvents_PNPEventEventHandler m_PNPEventDelegate;
    public _ICoreScannerEvents_CommandResponseEventEventHandler m_CommandResponseEventDelegate;
    public _ICoreScannerEvents_ScanRMDEventEventHandler m_ScanRMDEventDelegate;
    public _ICoreScannerEvents_IOEventEventHandler m_IOEventDelegate;
    public _ICoreScannerEvents_ScannerNotificationEventEventHandler m_ScannerNotificationEventDelegate;
    public _ICoreScannerEvents_BinaryDataEventEventHandler m_BinaryDataEventDelegate;
    public _ICoreScannerEvents_ParameterBarcodeEventHandler m_ParameterBarcodeDelegate;
    /// <summary>
    /// Cookie returned by IConnectionPoint.Advise. It is the only key the provider uses to unadvise
    /// this sink, so it must not change once set.
    /// </summary>
    public int m_dwCookie;

    /// <summary>
    /// The null check lets a sink subscribed for another event ignore this one. Ref arguments are
    /// passed straight through, so a handler's changes to them reach whoever called this method.
    /// </summary>
    public void ImageEvent(short eventType, int pscanData, short iLength, ref object pImageData, ref string pScanDataLabel)
    {
      if (this.m_ImageEventDelegate == null)
        return;
      this.m_ImageEventDelegate(eventType, pscanData, iLength, ref pImageData, ref pScanDataLabel);
    }

    public void VideoEvent(short eventType, int pscanData, ref object pImageData, ref string pScanDataLabel)
    {
      if (this.m_VideoEventDelegate == null)
        return;
      this.m_VideoEventDelegate(eventType, pscanData, ref pImageData, ref pScanDataLabel);
    }

    public void BarcodeEvent(short eventType, ref string pscanData)
    {
      if (this.m_BarcodeEventDelegate == null)
        return;
      this.m_BarcodeEventDelegate(eventType, ref pscanData);
    }

    public void PNPEvent(short eventType, ref string pscanData)
    {
      if (this.m_PNPEventDelegate == null)
        return;
      this.m_PNPEventDelegate(eventType, ref pscanData);
    }

    public void CommandResponseEvent(short eventType, ref string pCmdResponse)
    {
      if (this.m_CommandResponseEventDelegate == null)
        return;
      this.m_CommandResponseEventDelegate(eventType, ref pCmdResponse);
    }

    public void ScanRMDEvent(short eventType, ref string pscanData)
    {
      if (this.m_ScanRMDEventDelegate == null)
        return;
      this.m_ScanRMDEventDelegate(eventType, ref pscanData);
    }

    /// <summary>
    /// Unlike most events, IO data arrives as a single byte passed by value, so a handler has no
    /// ref argument to send anything back through.
    /// </summary>
    public void IOEvent(short eventType, byte data)
    {
      if (this.m_IOEventDelegate == null)
        return;
      this.m_IOEventDelegate(eventType, data);
    }

    public void ScannerNotificationEvent(short eventType, ref string pscanData)
    {
      if (this.m_ScannerNotificationEventDelegate == null)
        return;
      this.m_ScannerNotificationEventDelegate(eventType, ref pscanData);
    }

    public void BinaryDataEvent(short eventType, int pscanData, short iLength, ref object pImageData, ref string pScanDataLabel)
    {
      if (this.m_BinaryDataEventDelegate == null)
        return;
      this.m_BinaryDataEventDelegate(eventType, pscanData, iLength, ref pImageData, ref pScanDataLabel);
    }

    public void ParameterBarcode(short eventType, int pscanData, short symbologyID, ref object pImageData, ref string pScanDataLabel)
    {
      if (this.m_ParameterBarcodeDelegate == null)
        return;
      this.m_ParameterBarcodeDelegate(eventType, pscanData, symbologyID, ref pImageData, ref pScanDataLabel);
    }

    /// <summary>
    /// Internal, so only code in this assembly can create a sink. Every field starts cleared until
    /// the provider stores the cookie and one delegate.
    /// </summary>
    internal _ICoreScannerEvents_SinkHelper()
    {
      this.m_dwCookie = 0;
      this.m_ImageEventDelegate = null;
      this.m_VideoEventDelegate = null;
      this.m_BarcodeEventDelegate = null;
      this.m_PNPEventDelegate = null;
      this.m_CommandResponseEventDelegate = null;
      this.m_ScanRMDEventDelegate = null;
      this.m_IOEventDelegate = null;
      this.m_ScannerNotificationEventDelegate = null;
      this.m_BinaryDataEventDelegate = null;
      this.m_ParameterBarcodeDelegate = null;
    }
  }
}
