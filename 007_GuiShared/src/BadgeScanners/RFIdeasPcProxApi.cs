using System;

namespace GuiShared.BadgeScanners {
    /// <summary>
    /// The RF IDeas reader library for Windows (pcProxAPI.dll). It exposes the same calls as the
    /// Linux library, so the device handling and the config decoding match RFIDeasPcProxLinux.
    /// </summary>
    public class RFIdeasPcProxApi : IRFIdeasHw {
        private const string DLL_PATH = "pcProxAPI.dll";

        internal RFIdeasPcProxApi() {
            SetConnectProduct(uint.MaxValue);
            SetDevTypeSrch(0);
        }

        public bool SupportsLoadConfigFromFile {
            get {
                return true;
            }
        }
        public bool Connect() {
            USBDisconnect();
            return usbConnect() != 0;
        }
        public void Disconnect() {
            USBDisconnect();
        }

        public string GetLibraryVersion() {
            var sb = new System.Text.StringBuilder();
            sb.Append(getLibraryVersion_Major());
            sb.Append(".");
            sb.Append(getLibraryVersion_Minor());
            sb.Append(".");
            sb.Append(getLibraryVersion_Build());
            return sb.ToString();
        }
        public int GetDeviceCount() {
            return GetDevCnt();
        }
        public void SetActiveDevice(short index) {
            SetActDev(index);
        }

        public int GetDeviceUserID() {
            return GetLUID();
        }
        public void SetDeviceUserID(short newUserID) {
            SetLUID(newUserID);
            WriteCfg();
        }
        public BadgeFormatter LogReaderConfigInfo(bool createBadgeFormatter, System.Text.StringBuilder sb) {
            ushort maxConfigCount = GetMaxConfig();
            short backupCfg = GetActConfig();
            BadgeFormatter badgeFormatter = null;
            try {
                for(byte i = 0; i <= maxConfigCount; i++) {
                    SetActConfig(i);
                    ReadCfg();
                    short revBytes = getCfgFlags2_bRevBytes();
                    short revBits = getCfgFlags2_bRevWiegBits();
                    short wiegInv = getCfgFlags2_bWiegInvData();
                    short forceBitCnt = getCfgFlags_bFrcBitCntEx();
                    short leadParityBits = getIDBitCnts_iLeadParityBitCnt();
                    short totalBitsCount = getIDBitCnts_iTotalBitCnt();
                    short trailParityBits = getIDBitCnts_iTrailParityBitCnt();
                    int cardType = GetCardType();
                    int cardPriority = GetCardPriority();
                    
                    short bHaltKBSend = getCfgFlags_bHaltKBSnd();
                    short bUse64Bit = getCfgFlags3_bUse64Bit();
                    short bProxProEm = getCfgFlags3_bPrxProEm();
                    short bUseNumKP = getCfgFlags3_bUseNumKP();
                    short bNoUseELChar = getCfgFlags_bNoUseELChar();
                    ushort azerty = GetAZERTYShiftLock();
                    ushort extPrecision = GetExtendedPrecisionMath();

                    short bDispHex = getCfgFlags2_bDspHex();
                    short bLowerCaseHex = getCfgFlags3_bLowerCaseHex();
                    short bSndSFFC = getCfgFlags3_bSndSFFC();
                    short bSndFac = getCfgFlags_bSndFac();
                    short bStripFac = getCfgFlags_bStripFac();
                    short bUseDelFac2Id = getCfgFlags_bUseDelFac2Id();
                    short iFACDispLen = getIDDispParms_iFACDispLen();
                    short iFACIDDelim = getIDDispParms_iFACIDDelim();

                    short bSndSFID = getCfgFlags3_bSndSFID();
                    short iIDBitCnt = getIDBitCnts_iIDBitCnt();
                    short iIDDispLen = getIDDispParms_iIDDispLen();
                    short iExOutputFormat = getIDDispParms_iExOutputFormat();
                    short bSndSFON = getCfgFlags3_bSndSFON();
                    short bFixLenDsp = getCfgFlags_bFixLenDsp();

                    short bUseLeadChrs = getCfgFlags2_bUseLeadChrs();
                    short iLeadChr0 = getIDDispParms2_iLeadChr0();
                    short iLeadChr1 = getIDDispParms2_iLeadChr1();
                    short iLeadChr2 = getIDDispParms2_iLeadChr2();
                    short iLeadChrCnt = getIDDispParms2_iLeadChrCnt();

                    short iTrailChr0 = getIDDispParms3_iTrailChr0();
                    short iTrailChr1 = getIDDispParms3_iTrailChr1();
                    short iTrailChr2 = getIDDispParms3_iTrailChr2();
                    short iTrailChrCnt = getIDDispParms3_iTrailChrCnt();

                    sb.AppendLine("");
                    sb.Append($"Config: {i}; ");
                    sb.Append($"{nameof(cardType)}: {cardType:X}; ");
                    sb.Append($"{nameof(cardPriority)}: {cardPriority}; ");
                    sb.Append($"haltKbSend: {bHaltKBSend}; ");
                    sb.Append($"{nameof(revBytes)}: {revBytes}; ");
                    sb.Append($"{nameof(revBits)}: {revBits}; ");
                    sb.Append($"invData: {wiegInv}; ");
                    sb.Append($"frcBitCntEx: {forceBitCnt}; ");
                    sb.Append($"totalBitCnt: {totalBitsCount}; ");
                    sb.Append($"leadParityCnt: {leadParityBits}; ");
                    sb.Append($"trailParityCnt: {trailParityBits}; ");
                    sb.Append($"use64Bit: {bUse64Bit}; ");
                    sb.Append($"{nameof(extPrecision)}: {extPrecision}; ");
                    sb.Append($"iExOutFormat: {iExOutputFormat}; ");
                    sb.Append($"proxProEmulation: {bProxProEm}; ");
                    sb.Append($"useNumKeyPad: {bUseNumKP}; ");
                    sb.AppendLine("");
                    sb.Append("\t");

                    sb.Append($"dispHex: {bDispHex}; ");
                    sb.Append($"{nameof(bLowerCaseHex)}: {bLowerCaseHex}; ");
                    sb.Append($"{nameof(bSndSFFC)}: {bSndSFFC}; ");
                    sb.Append($"{nameof(bSndFac)}: {bSndFac}; ");
                    sb.Append($"{nameof(bStripFac)}: {bStripFac}; ");
                    sb.Append($"{nameof(iFACDispLen)}: {iFACDispLen}; ");
                    sb.Append($"{nameof(bUseDelFac2Id)}: {bUseDelFac2Id}; ");
                    sb.Append($"{nameof(iFACIDDelim)}: {iFACIDDelim:X}; ");

                    sb.Append($"{nameof(bSndSFID)}: {bSndSFID}; ");
                    sb.Append($"{nameof(iIDBitCnt)}: {iIDBitCnt}; ");
                    sb.Append($"{nameof(iIDDispLen)}: {iIDDispLen}; ");
                    sb.Append($"{nameof(bSndSFON)}: {bSndSFON}; ");
                    sb.Append($"{nameof(bFixLenDsp)}: {bFixLenDsp}; ");

                    sb.Append($"{nameof(bUseLeadChrs)}: {bUseLeadChrs}; ");
                    sb.Append($"{nameof(iLeadChrCnt)}: {iLeadChrCnt}; ");
                    sb.Append($"{nameof(iLeadChr0)}: {iLeadChr0}; ");
                    sb.Append($"{nameof(iLeadChr1)}: {iLeadChr1}; ");
                    sb.Append($"{nameof(iLeadChr2)}: {iLeadChr2}; ");

                    sb.Append($"{nameof(iTrailChrCnt)}: {iTrailChrCnt}; ");
                    sb.Append($"{nameof(iTrailChr0)}: {iTrailChr0}; ");
                    sb.Append($"{nameof(iTrailChr1)}: {iTrailChr1}; ");
                    sb.Append($"{nameof(iTrailChr2)}: {iTrailChr2}; ");

                    sb.Append($"{nameof(azerty)}: {azerty}; ");

                    if(i == 0 && createBadgeFormatter) {
                        badgeFormatter = new BadgeFormatter();
                        badgeFormatter.Slices = new System.Collections.Generic.List<BadgeSliceFormatter>();

                        if(bUseLeadChrs != 0) {
                            var leadChrsStr = string.Empty;
                            if(iLeadChrCnt > 0 && RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iLeadChr0, out char charRef1)) {
                                leadChrsStr += charRef1;
                            }
                            if(iLeadChrCnt > 1 && RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iLeadChr1, out char charRef2)) {
                                leadChrsStr += charRef2;
                            }
                            if(iLeadChrCnt > 2 && RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iLeadChr2, out char charRef3)) {
                                leadChrsStr += charRef3;
                            }
                            if(!string.IsNullOrEmpty(leadChrsStr)) {
                                badgeFormatter.Slices.Add(new BadgeSliceFormatter(leadChrsStr));
                            }
                        }

                        if(bStripFac != 0 && bSndFac != 0) {
                            badgeFormatter.Slices.Add(new BadgeSliceFormatter(iIDBitCnt, -1, bSndSFFC != 0, bLowerCaseHex != 0, (bFixLenDsp == 0) ? 0 : iFACDispLen));
                        }
                        if(bStripFac != 0 && bSndFac != 0 && bUseDelFac2Id != 0) {
                            if(RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iFACIDDelim, out char charRef4)) {
                                badgeFormatter.Slices.Add(new BadgeSliceFormatter(charRef4.ToString()));
                            }
                        }
                        badgeFormatter.Slices.Add(new BadgeSliceFormatter(0, (bStripFac == 0) ? -1 : iIDBitCnt,
                            bSndSFID != 0, bLowerCaseHex != 0, (bFixLenDsp == 0) ? 0 : iIDDispLen));
                        if(iTrailChrCnt > 0) {
                            var trailChrsStr = string.Empty;
                            if(iTrailChrCnt > 0 && RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iTrailChr0, out char charRef1)) {
                                trailChrsStr += charRef1;
                            }
                            if(iTrailChrCnt > 1 && RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iTrailChr1, out char charRef2)) {
                                trailChrsStr += charRef2;
                            }
                            if(iTrailChrCnt > 2 && RFIDeasPcProxLinux.RfideasUsbHidCodeToCharLookup.TryGetValue(iTrailChr2, out char charRef3)) {
                                trailChrsStr += charRef3;
                            }
                            if(!string.IsNullOrEmpty(trailChrsStr)) {
                                badgeFormatter.Slices.Add(new BadgeSliceFormatter(trailChrsStr));
                            }
                        }
                    }
                }
            } finally {
                SetActConfig((byte)backupCfg);
            }
            return badgeFormatter;
        }

        public int GetLastLibraryError() {
            return GetLastLibErr();
        }

        public int GetIdNumBitsLegacy(short maxBufferSize) {
            return getActiveID(maxBufferSize);
        }
        public int GetIdNumBits(short maxBufferSize) {
            return getActiveID32(maxBufferSize);
        }

        public byte GetIdByte(short index) {
            return getActiveID_byte(index);
        }
        public char GetPartNumberChar(ushort index) {
            return getPartNumberString_char(index);
        }

        public bool LoadConfigFromFile(string configFilePath) {
            for(short i = 0; i < configFilePath.Length; i++) {
                readDevCfgFmFile_char(i, configFilePath[i]);
            }
            var status = readDevCfgFmFile_char(255, (char)0) != 0;
            if(status) {
                status = WriteCfg() != 0;
            }
            return status;
        }

        public string GetGeneralDeviceLogInfo() {
            return $"RFIDeas info, DeviceType: {rf_GetDevType()}; LUID: {GetLUID()}; DeviceID: {GetDID()}; Product: {GetProduct()}; ";
        }

        public static string getDeviceName() {
            string name = "";
            for(short i = 0; i < 127; i++) {
                char val = getDevName_char(i);
                if(val == '\0')
                    break;
                name += val;
            }
            return name;
        }

        #region PInvoke

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetCardPriority();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetAZERTYShiftLock();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetExtendedPrecisionMath();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iExOutputFormat();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort readDevCfgFmFile_char(short index, char c);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort writeDevCfgToFile_char(short index, char c);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetActConfig();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetCardType();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetDID();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetDevCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetLUID();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetLastLibErr();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetMaxConfig();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern uint GetProduct();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort ReadCfg();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetActConfig(byte n);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetActDev(short iNdx);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetConnectProduct(uint bits);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetDevTypeSrch(short iSrchType);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetLUID(short LUID);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort USBDisconnect();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort WriteCfg();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getActiveID(short wBufMaxSz);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getActiveID32(short wBufMaxSz);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern byte getActiveID_byte(short index);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bDspHex();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bRevBytes();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bRevWiegBits();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bUseLeadChrs();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bWiegInvData();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bLowerCaseHex();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bPrxProEm();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bSndSFFC();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bSndSFID();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bSndSFON();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bUse64Bit();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bUseNumKP();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bFixLenDsp();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bFrcBitCntEx();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bHaltKBSnd();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bNoUseELChar();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bSndFac();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bStripFac();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bUseDelFac2Id();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern char getDevName_char(short index);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iIDBitCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iLeadParityBitCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iTotalBitCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iTrailParityBitCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChr0();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChr1();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChr2();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChrCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChr0();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChr1();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChr2();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChrCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iFACDispLen();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iFACIDDelim();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iIDDispLen();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLibraryVersion_Build();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLibraryVersion_Major();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLibraryVersion_Minor();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern char getPartNumberString_char(ushort index);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short rf_GetDevType();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort usbConnect();
        #endregion
    }
}
