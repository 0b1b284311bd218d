/*
 * Wraps a native USB badge-reader library behind the IRFIdeasHw interface, and nearly every method
 * simply forwards to one P/Invoke entry point. The class keeps no fields, so all connection,
 * active-device and configuration state lives inside the native library between calls. A caller
 * connects first and may choose a device with SetActiveDevice. Later ID, user-ID and configuration
 * calls then act on that device. LogReaderConfigInfo refreshes the library's configuration with
 * ReadCfg, then reads many individual settings and writes them as text into a caller-supplied
 * StringBuilder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GuiShared.BadgeScanners
{
    /* @formatter:off*/
    // ReSharper disable InconsistentNaming
    public class RFIDeasPcProxLegacy : IRFIdeasHw
    {
        /// <summary>
        /// This is a bare relative file name. DllImport finds it through the normal DLL search
        /// order. IsLibraryPresent checks the same name with File.Exists, which resolves it against
        /// the current working directory instead.
        /// </summary>
        private const string DLL_PATH = "pcProxLegacyAPI.dll"; 


        /// <summary>
        /// Connect treats a non-zero ushort from usbConnect as success. The other ushort results,
        /// from USBDisconnect, SetActDev, SetLUID and WriteCfg, are dropped by the wrappers below.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern ushort usbConnect();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern ushort USBDisconnect();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int32  GetLastLibErr();
        /// <summary>
        /// Both ID calls take a maximum buffer size and return Int16. GetIdNumBits and
        /// GetIdNumBitsLegacy widen that result to int for callers.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16  getActiveID32(Int16 wBufMaxSz);
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16  getActiveID(Int16 wBufMaxSz);
        /// <summary>
        /// Returns one byte of the current ID for the given index; GetIdByte exposes it.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern  byte  getActiveID_byte(Int16 index);
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16 getLibraryVersion_Major();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16 getLibraryVersion_Minor();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16 getLibraryVersion_Build();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16 GetDevCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern ushort SetActDev(Int16 iNdx);
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern ushort SetLUID(Int16 LUID);
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern Int16 GetLUID(); //read
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern ushort WriteCfg();

        /// <summary>
        /// Returns one character of the part number for each index, so a caller builds the full
        /// string by calling GetPartNumberChar repeatedly.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] private static extern char getPartNumberString_char(ushort index);
        /// <summary>
        /// Unlike the private imports above, this declaration and those below are public, so other
        /// code can call them directly. GetGeneralDeviceLogInfo uses rf_GetDevType and GetDID.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 rf_GetDevType(); //read; 
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 GetDID();//read; 

        /// <summary>
        /// LogReaderConfigInfo calls this before any of the configuration getters that follow, so
        /// their values describe the currently active device.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern ushort ReadCfg();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags2_bRevBytes();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags2_bRevWiegBits();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags2_bWiegInvData();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags_bFrcBitCntEx();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags_bHaltKBSnd();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags_bSndFac();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags_bStripFac();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags_bUseDelFac2Id();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDBitCnts_iTotalBitCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDBitCnts_iTrailParityBitCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags3_bUse64Bit();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags3_bUseNumKP();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags3_bPrxProEm();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags2_bDspHex();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags3_bSndSFFC();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms_iFACDispLen();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms_iFACIDDelim();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDBitCnts_iIDBitCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags3_bSndSFID();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDBitCnts_iLeadParityBitCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags3_bSndSFON();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags_bFixLenDsp();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getCfgFlags2_bUseLeadChrs();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms2_iLeadChr0();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms2_iLeadChr1();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms2_iLeadChr2();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms2_iLeadChrCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms3_iTrailChr0();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms3_iTrailChr1();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms3_iTrailChr2();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms3_iTrailChrCnt();
        [DllImport(DLL_PATH, CharSet = CharSet.Ansi)] public static extern Int16 getIDDispParms_iIDDispLen();


        /* @formatter:on*/
        // ReSharper restore InconsistentNaming
        internal RFIDeasPcProxLegacy()
        {
        }

        /// <summary>
        /// File.Exists returns false instead of throwing for a missing file, a bad path or no
        /// permission. A true result only means the file is there; nothing is loaded or checked
        /// here.
        /// </summary>
        public static bool IsLibraryPresent()
        {
            return File.Exists(DLL_PATH);
        }

        /// <summary>
        /// This stays false to match LoadConfigFromFile, which ignores its argument and returns
        /// false.
        /// </summary>
        public bool SupportsLoadConfigFromFile { get { return false; } }

        /// <summary>
        /// Returns true only when usbConnect gives a non-zero value; for example, 0 yields false.
        /// The result of USBDisconnect is discarded, so disconnecting with nothing open does not
        /// stop the connect.
        /// </summary>
        public bool Connect()
        {
            USBDisconnect(); // just in case something was active here, try to disconnect first

            return (usbConnect() != 0);
        }

        public void Disconnect()
        {
            USBDisconnect();
        }

        public string GetLibraryVersion()
        {
            // Makes three separate native calls with no padding. For example, major 1, minor 2 and
            // build 30 give "1.2.30".
            return $"{getLibraryVersion_Major()}.{getLibraryVersion_Minor()}.{getLibraryVersion_Build()}";
        }

        public int GetDeviceCount()
        {
            // The native Int16 count is widened to int.
            return GetDevCnt();
        }

        /// <summary>
        /// The index is passed through unchanged and SetActDev's result is dropped.
        /// GetDeviceUserID, SetDeviceUserID and LogReaderConfigInfo then act on whichever device
        /// the library now has active.
        /// </summary>
        public void SetActiveDevice(Int16 index)
        {
            SetActDev(index);
        }

        public int GetDeviceUserID()
        {
            return GetLUID();
        }

        /// <summary>
        /// SetLUID runs before WriteCfg, so the written configuration already holds the new ID.
        /// Neither native result reaches the caller.
        /// </summary>
        public void SetDeviceUserID(Int16 newUserID)
        {
            SetLUID(newUserID); // Int16
            WriteCfg();
        }

        /// <summary>
        /// Writes two lines into sb. The first has keyboard, bit-order and bit-count settings. The
        /// second is tab-indented and has facility-code, ID-display and lead and trail character
        /// settings.
        /// </summary>
        public BadgeFormatter LogReaderConfigInfo(bool createBadgeFormatter, StringBuilder sb)
        {
            ReadCfg(); // this reads the current info from the current active device

            // Every value is read into a local before any text is built, so the order of the log
            // output below does not depend on the order of these native reads.
            Int16 revBytes = getCfgFlags2_bRevBytes();
            Int16 revBits = getCfgFlags2_bRevWiegBits();
            Int16 invData = getCfgFlags2_bWiegInvData();
            Int16 frcBitCntEx = getCfgFlags_bFrcBitCntEx();
            Int16 leadParityCnt = getIDBitCnts_iLeadParityBitCnt();
            Int16 totalBitCnt = getIDBitCnts_iTotalBitCnt();
            Int16 trailParityCnt = getIDBitCnts_iTrailParityBitCnt();

            Int16 haltKbSend = getCfgFlags_bHaltKBSnd();

            Int16 use64Bit = getCfgFlags3_bUse64Bit();
            Int16 proxEmulate = getCfgFlags3_bPrxProEm();
            Int16 useNumKp = getCfgFlags3_bUseNumKP();

            Int16 dispHex = getCfgFlags2_bDspHex();
            Int16 sndSFFC = getCfgFlags3_bSndSFFC();
            Int16 sndFac = getCfgFlags_bSndFac();
            Int16 strpFac = getCfgFlags_bStripFac();
            Int16 useDelFac2Id = getCfgFlags_bUseDelFac2Id();
            Int16 facDspLen = getIDDispParms_iFACDispLen();
            Int16 facIdDeLim = getIDDispParms_iFACIDDelim();

            Int16 sndSfId = getCfgFlags3_bSndSFID();
            Int16 idBitCnt = getIDBitCnts_iIDBitCnt();
            Int16 idDspLen = getIDDispParms_iIDDispLen();

            Int16 sndSFON = getCfgFlags3_bSndSFON();
            Int16 fixLenDsp = getCfgFlags_bFixLenDsp();
            Int16 useLedChrs = getCfgFlags2_bUseLeadChrs();

            Int16 ledChr0 = getIDDispParms2_iLeadChr0();
            Int16 ledChr1 = getIDDispParms2_iLeadChr1();
            Int16 ledChr2 = getIDDispParms2_iLeadChr2();
            Int16 leadChrCnt = getIDDispParms2_iLeadChrCnt();

            Int16 trailChr0 = getIDDispParms3_iTrailChr0();
            Int16 trailChr1 = getIDDispParms3_iTrailChr1();
            Int16 trailChr2 = getIDDispParms3_iTrailChr2();
            Int16 trailChrCnt = getIDDispParms3_iTrailChrCnt();

            // The leading AppendLine starts the summary on a fresh line, so it does not run on
            // from text already in sb.
            sb.AppendLine(""); sb.Append($"{"haltKbSend"}: {haltKbSend}; ");
            sb.Append($"{"revBytes"}: {revBytes}; ");
            sb.Append($"{"revBits"}: {revBits}; ");
            sb.Append($"{"invData"}: {invData}; ");
            sb.Append($"{"frcBitCntEx"}: {frcBitCntEx}; ");
            sb.Append($"{"totalBitCnt"}: {totalBitCnt}; ");
            sb.Append($"{"leadParityCnt"}: {leadParityCnt}; ");
            sb.Append($"{"trailParityCnt"}: {trailParityCnt}; ");
            sb.Append($"{"use64Bit"}: {use64Bit}; ");
            sb.Append($"{"proxProEmulation"}: {proxEmulate}; ");
            sb.Append($"{"useNumKeyPad"}: {useNumKp}; ");
            // The tab marks the second group as a continuation of the same summary when the log is
            // read.
            sb.AppendLine(""); sb.Append("\t");
            sb.Append($"{"dispHex"}: {dispHex}; ");
            sb.Append($"{"bSndSFFC"}: {sndSFFC}; ");
            sb.Append($"{"bSndFac"}: {sndFac}; ");
            sb.Append($"{"bStripFac"}: {strpFac}; ");
            sb.Append($"{"iFACDispLen"}: {facDspLen}; ");
            sb.Append($"{"bUseDelFac2Id"}: {useDelFac2Id}; ");
            // Only the delimiter uses the X format; for example, 44 prints as 2C. Every other
            // value prints in decimal.
            sb.Append($"{"iFACIDDelim"}: {facIdDeLim:X}; ");
            sb.Append($"{"bSndSFID"}: {sndSfId}; ");
            sb.Append($"{"iIDBitCnt"}: {idBitCnt}; ");
            sb.Append($"{"iIDDispLen"}: {idDspLen}; ");
            sb.Append($"{"bSndSFON"}: {sndSFON}; ");
            sb.Append($"{"bFixLenDsp"}: {fixLenDsp}; ");
            sb.Append($"{"bUseLeadChrs"}: {useLedChrs}; ");
            sb.Append($"{"iLeadChrCnt"}: {leadChrCnt}; ");
            sb.Append($"{"iLeadChr0"}: {ledChr0}; ");
            sb.Append($"{"iLeadChr1"}: {ledChr1}; ");
            sb.Append($"{"iLeadChr2"}: {ledChr2}; ");
            sb.Append($"{"iTrailChrCnt"}: {trailChrCnt}; ");
            sb.Append($"{"iTrailChr0"}: {trailChr0}; ");
            sb.Append($"{"iTrailChr1"}: {trailChr1}; ");
            sb.Append($"{"iTrailChr2"}: {trailChr2}; ");
            return null;
        }

        public string GetGeneralDeviceLogInfo()
        {
            // Makes three independent native calls. LUID is read straight from GetLUID, the same
            // source GetDeviceUserID uses.
            return $"RFIDeas info, DeviceType: {rf_GetDevType()}; LUID: {GetLUID()}; DeviceID: {GetDID()}; ";
        }

        public int GetLastLibraryError()
        {
            return GetLastLibErr();
        }

        /// <summary>
        /// Uses getActiveID, while GetIdNumBits below uses getActiveID32. Both pass maxBufferSize
        /// through unchanged.
        /// </summary>
        public int GetIdNumBitsLegacy(short maxBufferSize)
        {
            return getActiveID(maxBufferSize);
        }

        public int GetIdNumBits(short maxBufferSize)
        {
            return getActiveID32(maxBufferSize);
        }

        /// <summary>
        /// The short index goes straight to getActiveID_byte without being compared to any ID
        /// length.
        /// </summary>
        public byte GetIdByte(short index)
        {
            return getActiveID_byte(index);
        }

        public char GetPartNumberChar(ushort index)
        {
            return getPartNumberString_char(index);
        }

        public bool LoadConfigFromFile(string filePath)
        {
            // filePath is never read. Callers can check SupportsLoadConfigFromFile first to avoid
            // calling this.
            return false; // not supported
        }
    }
}
