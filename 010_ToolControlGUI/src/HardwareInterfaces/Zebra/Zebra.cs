using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Common;
using CoreScanner;

namespace ToolControlGUI.HardwareInterfaces.Zebra
{
    /// <summary>
    /// A Zebra barcode scanner reached through the CoreScanner driver (COM): opens the driver,
    /// subscribes to barcode events and passes each barcode to the callback; the trigger and the
    /// aiming light can be driven from software.
    /// </summary>
    public class Zebra : IDisposable
    {
        #region CoreScanner constants
        private const short SCANNER_TYPES_ALL = 1;
        private const int SUBSCRIBE_BARCODE = 1;
        private const int REGISTER_FOR_EVENTS = 1001;
        private const int DEVICE_AIM_OFF = 2002;
        private const int DEVICE_AIM_ON = 2003;
        private const int DEVICE_PULL_TRIGGER = 2011;
        private const int DEVICE_RELEASE_TRIGGER = 2012;
        private const int STATUS_SUCCESS = 0;
        #endregion

        #region DataMembers
        private readonly Action<string> mBarcodeCallback;
        private readonly object mLock = new object();
        private CCoreScannerClass mCoreScanner;
        private string mScannerId;
        #endregion

        /// <summary>
        /// Throws when the driver cannot be opened.
        /// </summary>
        public Zebra(Action<string> barcodeCallback)
        {
            mBarcodeCallback = barcodeCallback;
            mCoreScanner = new CCoreScannerClass();

            mCoreScanner.Open(0, new short[] { SCANNER_TYPES_ALL }, 1, out int status);
            CheckStatus(status, "Open");

            mCoreScanner.GetScanners(out short count, new int[255], out string scannersXml, out status);
            CheckStatus(status, "GetScanners");
            // The commands go to the first scanner attached.
            mScannerId = XDocument.Parse(scannersXml).Descendants("scannerID").FirstOrDefault()?.Value;
            Log.Write($"Zebra scanners: {count}, using {mScannerId}");

            mCoreScanner.BarcodeEvent += OnBarcodeEvent;
            string inXml = $"<inArgs><cmdArgs><arg-int>1</arg-int><arg-int>{SUBSCRIBE_BARCODE}</arg-int></cmdArgs></inArgs>";
            mCoreScanner.ExecCommand(REGISTER_FOR_EVENTS, ref inXml, out _, out status);
            CheckStatus(status, "RegisterForEvents");
        }

        #region Commands
        public void AimOn() => ExecDeviceCommand(DEVICE_AIM_ON);

        public void AimOff() => ExecDeviceCommand(DEVICE_AIM_OFF);

        public void DevicePullTrigger() => ExecDeviceCommand(DEVICE_PULL_TRIGGER);

        public void DeviceReleaseTrigger() => ExecDeviceCommand(DEVICE_RELEASE_TRIGGER);

        private void ExecDeviceCommand(int opcode)
        {
            lock (mLock)
            {
                if (mCoreScanner == null)
                    return;
                string inXml = $"<inArgs><scannerID>{mScannerId}</scannerID></inArgs>";
                mCoreScanner.ExecCommand(opcode, ref inXml, out _, out int status);
                CheckStatus(status, "Command " + opcode);
            }
        }

        private static void CheckStatus(int status, string operation)
        {
            if (status != STATUS_SUCCESS)
                throw new InvalidOperationException($"Zebra scanner {operation} failed, status {status}");
        }
        #endregion

        /// <summary>
        /// The label comes as hexadecimal character codes ("0x31 0x32 ..").
        /// </summary>
        private void OnBarcodeEvent(short eventType, ref string scanData)
        {
            try
            {
                string label = XDocument.Parse(scanData).Descendants("datalabel").FirstOrDefault()?.Value;
                if (label == null)
                    return;
                var text = new StringBuilder();
                foreach (string code in label.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    text.Append((char)int.Parse(code.Replace("0x", ""), NumberStyles.HexNumber));
                }
                mBarcodeCallback?.Invoke(text.ToString());
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                if (mCoreScanner == null)
                    return;
                mCoreScanner.BarcodeEvent -= OnBarcodeEvent;
                mCoreScanner.Close(0, out _);
                mCoreScanner = null;
            }
        }
    }
}
