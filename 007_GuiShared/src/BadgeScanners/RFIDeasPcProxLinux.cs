/*
 * Wraps a native shared library behind the IRFIdeasHw instance methods so callers can connect to a
 * badge scanner, pick a device, read ID bits and dump or load its configuration. The constructor
 * pushes search settings into the library once, and Connect drops any open USB link before opening
 * a new one. Most instance methods pass straight through to a static extern, but
 * LogReaderConfigInfo walks every config slot, logs its settings and can build a BadgeFormatter
 * from slot 0, turning key codes into characters through the static lookup table. Which device and
 * which config slot are active is held by the native library between calls, so reads of settings
 * depend on what was selected last.
 */
using System;

namespace GuiShared.BadgeScanners {
    /// <summary>
    /// Every native entry point is a static extern and the class has no instance fields, so an
    /// instance carries no managed state of its own; creating two instances does not give two
    /// separate native sessions on the managed side.
    /// </summary>
    public class RFIDeasPcProxLinux : IRFIdeasHw {
        /// <summary>
        /// A bare file name with no directory, so every DllImport below resolves the library
        /// through the runtime's normal native library probing; renaming the file means changing
        /// only this constant.
        /// </summary>
        private const string DLL_PATH = "libpcProxAPI.so";

        /// <summary>
        /// Internal, so only code in this assembly can create the wrapper. The two search settings
        /// are set here, before any Connect, so the first usbConnect already uses them:
        /// SetConnectProduct gets uint.MaxValue, a value with all 32 bits set, and SetDevTypeSrch
        /// gets 0. Both status codes are discarded, so a failure here only shows up later as a
        /// failed Connect or an error from GetLastLibraryError.
        /// </summary>
        internal RFIDeasPcProxLinux() {
            SetConnectProduct(uint.MaxValue);
            SetDevTypeSrch(0);
        }

        /// <summary>
        /// Returns true for this class, which tells callers that LoadConfigFromFile below does real
        /// work instead of refusing the request.
        /// </summary>
        public bool SupportsLoadConfigFromFile {
            get {
                return true;
            }
        }
        /// <summary>
        /// USBDisconnect runs first, so calling Connect twice closes the earlier link before
        /// opening a new one; its status is ignored, which lets this work when nothing is connected
        /// yet. The result treats any nonzero return from usbConnect as success, so a return of 0
        /// gives false.
        /// </summary>
        public bool Connect() {
            USBDisconnect();
            return usbConnect() != 0;
        }
        /// <summary>
        /// Uses the same USBDisconnect call that Connect makes before reconnecting; its status code
        /// is dropped, so this method cannot report a failed disconnect.
        /// </summary>
        public void Disconnect() {
            USBDisconnect();
        }

        /// <summary>
        /// Joins three separate native calls into one dotted string in major, minor, build order;
        /// for example, returns of 4, 2 and 17 give "4.2.17". Each part is a short, so a negative
        /// value from the library would appear with its minus sign.
        /// </summary>
        public string GetLibraryVersion() {
            var sb = new System.Text.StringBuilder();
            sb.Append(getLibraryVersion_Major());
            sb.Append(".");
            sb.Append(getLibraryVersion_Minor());
            sb.Append(".");
            sb.Append(getLibraryVersion_Build());
            return sb.ToString();
        }
        /// <summary>
        /// The native count is a short that is widened to int here with no error check, so whatever
        /// the library reports, including a negative value, is passed to the caller unchanged.
        /// </summary>
        public int GetDeviceCount() {
            return GetDevCnt();
        }
        /// <summary>
        /// The index goes straight to SetActDev without a range check against GetDeviceCount, and
        /// the returned status is dropped, so an out-of-range index fails silently here.
        /// </summary>
        public void SetActiveDevice(short index) {
            SetActDev(index);
        }


        /// <summary>
        /// Reads the ID through GetLUID, the same call GetGeneralDeviceLogInfo uses for its LUID
        /// field; the short result is widened to int.
        /// </summary>
        public int GetDeviceUserID() {
            return GetLUID();
        }
        /// <summary>
        /// SetLUID is followed right away by WriteCfg, the same write step LoadConfigFromFile uses
        /// after loading, so the new ID goes out as part of a config write. Both status codes are
        /// dropped, so the caller gets no sign of failure and must check GetLastLibraryError if it
        /// needs one.
        /// </summary>
        public void SetDeviceUserID(short newUserID) {
            SetLUID(newUserID);
            WriteCfg();
        }
        /// <summary>
        /// Appends one block of text per config slot to sb and, when createBadgeFormatter is true,
        /// also returns a BadgeFormatter built from slot 0's settings; otherwise it returns null.
        /// The active slot is changed inside the loop and put back in the finally block, so callers
        /// see the same active slot afterwards even if a native call or an append throws. sb must
        /// not be null, because the first append happens inside the loop for slot 0.
        /// </summary>
        public BadgeFormatter LogReaderConfigInfo(bool createBadgeFormatter, System.Text.StringBuilder sb) {
            // GetMaxConfig is used as an inclusive upper bound by the loop below, so a value of 2
            // means slots 0, 1 and 2 are read.
            ushort maxConfigCount = GetMaxConfig();
            // Saved before the loop changes the active slot, so the finally block can restore it;
            // without this the reader would be left on the last slot read.
            short backupCfg = GetActConfig();
            BadgeFormatter badgeFormatter = null;
            try {
                // i runs from 0 up to and including maxConfigCount, so with maxConfigCount = 3 the
                // loop reads four slots: 0, 1, 2 and 3.
                for(byte i = 0; i <= maxConfigCount; i++) {
                    // SetActConfig and then ReadCfg run before any getter in this pass, so every
                    // value read below belongs to slot i and not to the slot read in the previous
                    // pass.
                    SetActConfig(i);
                    ReadCfg();
                    short revBytes = getCfgFlags2_bRevBytes();
                    short revBits = getCfgFlags2_bRevWiegBits();
                    short wiegInv = getCfgFlags2_bWiegInvData();
                    short forceBitCnt = getCfgFlags_bFrcBitCntEx();
                    short leadParityBits = getIDBitCnts_iLeadParityBitCnt();
                    short totalBitsCount = getIDBitCnts_iTotalBitCnt();
                    short trailParityBits = getIDBitCnts_iTrailParityBitCnt();
                    // GetCardType and GetCardPriority return int while the flag getters return
                    // short; the card type is later written in hexadecimal.
                    int cardType = GetCardType();
                    int cardPriority = GetCardPriority();
                    
                    short bHaltKBSend = getCfgFlags_bHaltKBSnd();
                    short bUse64Bit = getCfgFlags3_bUse64Bit();
                    short bProxProEm = getCfgFlags3_bPrxProEm();
                    short bUseNumKP = getCfgFlags3_bUseNumKP();
                    short bNoUseELChar = getCfgFlags_bNoUseELChar();
                    // GetAZERTYShiftLock and GetExtendedPrecisionMath return ushort, unlike the
                    // short flag getters around them; they are only logged, never used for the
                    // formatter.
                    ushort azerty = GetAZERTYShiftLock();
                    ushort extPrecision = GetExtendedPrecisionMath();

                    short bDispHex = getCfgFlags2_bDspHex();
                    short bLowerCaseHex = getCfgFlags3_bLowerCaseHex();
                    short bSndSFFC = getCfgFlags3_bSndSFFC();
                    short bSndFac = getCfgFlags_bSndFac();
                    short bStripFac = getCfgFlags_bStripFac();
                    short bUseDelFac2Id = getCfgFlags_bUseDelFac2Id();
                    // The two display lengths read here and below feed the fixed-width argument of
                    // the facility and ID slices when bFixLenDsp is nonzero.
                    short iFACDispLen = getIDDispParms_iFACDispLen();
                    // iFACIDDelim is a key code, not a character; it is logged in hexadecimal and
                    // turned into a character through RfideasUsbHidCodeToCharLookup only when the
                    // formatter is built.
                    short iFACIDDelim = getIDDispParms_iFACIDDelim();

                    short bSndSFID = getCfgFlags3_bSndSFID();
                    // iIDBitCnt is the single split point shared by the facility slice and the ID
                    // slice when the facility is stripped.
                    short iIDBitCnt = getIDBitCnts_iIDBitCnt();
                    short iIDDispLen = getIDDispParms_iIDDispLen();
                    short iExOutputFormat = getIDDispParms_iExOutputFormat();
                    short bSndSFON = getCfgFlags3_bSndSFON();
                    short bFixLenDsp = getCfgFlags_bFixLenDsp();

                    short bUseLeadChrs = getCfgFlags2_bUseLeadChrs();
                    // The three lead codes are always read, but only the first iLeadChrCnt of them
                    // are used when building the formatter.
                    short iLeadChr0 = getIDDispParms2_iLeadChr0();
                    short iLeadChr1 = getIDDispParms2_iLeadChr1();
                    short iLeadChr2 = getIDDispParms2_iLeadChr2();
                    short iLeadChrCnt = getIDDispParms2_iLeadChrCnt();

                    // The trailing codes follow the same count rule as the lead codes: only the
                    // first iTrailChrCnt of the three are used.
                    short iTrailChr0 = getIDDispParms3_iTrailChr0();
                    short iTrailChr1 = getIDDispParms3_iTrailChr1();
                    short iTrailChr2 = getIDDispParms3_iTrailChr2();
                    short iTrailChrCnt = getIDDispParms3_iTrailChrCnt();

                    // Each slot's entry starts on a fresh line, and every field is written as
                    // "name: value; ". The entry is split over two lines, the second starting with
                    // a tab, so the bit-layout fields come first and the display fields after
                    // them.
                    sb.AppendLine("");
                    sb.Append($"Config: {i}; ");
                    // The :X format writes the card type in hexadecimal; for example, a card type
                    // of 255 appears as FF. The other numeric fields in this block are decimal.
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
                    // The delimiter key code is written in hexadecimal with :X, unlike the other
                    // display fields, so a code of 45 appears as 2D.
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

                    // azerty is the last field of the slot's entry; no line break follows, so the
                    // next slot's opening AppendLine is what ends this line.
                    sb.Append($"{nameof(azerty)}: {azerty}; ");

                    // The formatter comes only from slot 0 and only when the caller asked for it;
                    // other slots are logged but never shape the returned formatter. The Slices
                    // list is created fresh here, and slices are added in a fixed order: lead
                    // characters, facility, facility/ID delimiter, ID, trailing characters.
                    if(i == 0 && createBadgeFormatter) {
                        badgeFormatter = new BadgeFormatter();
                        badgeFormatter.Slices = new System.Collections.Generic.List<BadgeSliceFormatter>();

                        // Lead characters are added only when bUseLeadChrs is nonzero. Each of the
                        // three codes is used only if the count reaches its position, and a code
                        // missing from the lookup table is skipped without leaving a gap. For
                        // example, iLeadChrCnt = 2 with codes 4 and 5 gives "ab"; with codes 4 and
                        // 0, only "a" is produced, since 0 is not in the table.
                        if(bUseLeadChrs != 0) {
                            var leadChrsStr = string.Empty;
                            if(iLeadChrCnt > 0 && RfideasUsbHidCodeToCharLookup.TryGetValue(iLeadChr0, out char charRef1)) {
                                leadChrsStr += charRef1;
                            }
                            if(iLeadChrCnt > 1 && RfideasUsbHidCodeToCharLookup.TryGetValue(iLeadChr1, out char charRef2)) {
                                leadChrsStr += charRef2;
                            }
                            if(iLeadChrCnt > 2 && RfideasUsbHidCodeToCharLookup.TryGetValue(iLeadChr2, out char charRef3)) {
                                leadChrsStr += charRef3;
                            }
                            // If no lead code maps to a character, no slice is added, so the
                            // formatter never holds an empty literal slice.
                            if(!string.IsNullOrEmpty(leadChrsStr)) {
                                badgeFormatter.Slices.Add(new BadgeSliceFormatter(leadChrsStr));
                            }
                        }

                        // A facility slice is added only when both bStripFac and bSndFac are
                        // nonzero. It gets iIDBitCnt as its first argument and -1 as its second.
                        // Its width argument is iFACDispLen when bFixLenDsp is nonzero and 0
                        // otherwise. For example, iIDBitCnt = 16, bFixLenDsp = 1 and iFACDispLen =
                        // 3 give the arguments 16, -1, then the two hex flags, then 3.
                        if(bStripFac != 0 && bSndFac != 0) {
                            badgeFormatter.Slices.Add(new BadgeSliceFormatter(iIDBitCnt, -1, bSndSFFC != 0, bLowerCaseHex != 0, (bFixLenDsp == 0) ? 0 : iFACDispLen));
                        }
                        // Needs the same two facility flags plus bUseDelFac2Id. The delimiter
                        // slice is added only when the code is found in the lookup table, so an
                        // unmapped delimiter code adds nothing and the facility and ID slices end
                        // up next to each other.
                        if(bStripFac != 0 && bSndFac != 0 && bUseDelFac2Id != 0) {
                            if(RfideasUsbHidCodeToCharLookup.TryGetValue(iFACIDDelim, out char charRef4)) {
                                badgeFormatter.Slices.Add(new BadgeSliceFormatter(charRef4.ToString()));
                            }
                        }
                        // The ID slice is always added when a formatter is built. Its first
                        // argument is 0, and its second is -1 when the facility is not stripped,
                        // or iIDBitCnt when it is; so the ID and facility slices split at the same
                        // value. With bStripFac = 1, iIDBitCnt = 16, bFixLenDsp = 1 and iIDDispLen
                        // = 5, the arguments are 0, 16, the two flags and 5; with bStripFac = 0
                        // and bFixLenDsp = 0, they are 0, -1, the flags and 0.
                        badgeFormatter.Slices.Add(new BadgeSliceFormatter(0, (bStripFac == 0) ? -1 : iIDBitCnt,
                            bSndSFID != 0, bLowerCaseHex != 0, (bFixLenDsp == 0) ? 0 : iIDDispLen));
                        // Unlike the lead characters, the trailing characters have no separate
                        // enable flag here; a count above 0 is enough. Mapping follows the same
                        // rules as the lead block: positions past the count and codes not in the
                        // table are skipped.
                        if(iTrailChrCnt > 0) {
                            var trailChrsStr = string.Empty;
                            if(iTrailChrCnt > 0 && RfideasUsbHidCodeToCharLookup.TryGetValue(iTrailChr0, out char charRef1)) {
                                trailChrsStr += charRef1;
                            }
                            if(iTrailChrCnt > 1 && RfideasUsbHidCodeToCharLookup.TryGetValue(iTrailChr1, out char charRef2)) {
                                trailChrsStr += charRef2;
                            }
                            if(iTrailChrCnt > 2 && RfideasUsbHidCodeToCharLookup.TryGetValue(iTrailChr2, out char charRef3)) {
                                trailChrsStr += charRef3;
                            }
                            // As with the lead block, an all-unmapped set of trailing codes adds
                            // no slice.
                            if(!string.IsNullOrEmpty(trailChrsStr)) {
                                badgeFormatter.Slices.Add(new BadgeSliceFormatter(trailChrsStr));
                            }
                        }
                    }
                }
            } finally {
                // Runs on normal exit and on any exception, so the slot active before the call is
                // restored. The short from GetActConfig is cast to byte because SetActConfig takes
                // a byte, so the saved slot number must fit in 0 to 255 to come back unchanged.
                SetActConfig((byte)backupCfg);
            }
            // null when createBadgeFormatter was false; otherwise a formatter that always holds at
            // least the ID slice.
            return badgeFormatter;
        }

        /// <summary>
        /// Returns the library's last error code unchanged. Several wrapper methods in this class
        /// drop native status codes, so this is the way to learn why a silent call failed.
        /// </summary>
        public int GetLastLibraryError() {
            return GetLastLibErr();
        }

        /// <summary>
        /// The caller's buffer size limit is passed to getActiveID, and the short result is widened
        /// to int. The individual bytes are then read one at a time through GetIdByte.
        /// </summary>
        public int GetIdNumBitsLegacy(short maxBufferSize) {
            return getActiveID(maxBufferSize);
        }
        /// <summary>
        /// Same as GetIdNumBitsLegacy but calls getActiveID32. Both take the same size limit and
        /// return the native short widened to int, so callers can switch between them without other
        /// changes.
        /// </summary>
        public int GetIdNumBits(short maxBufferSize) {
            return getActiveID32(maxBufferSize);
        }

        /// <summary>
        /// Reads one byte of the ID fetched by the last getActiveID or getActiveID32 call, by
        /// index; the index is not checked against that call's result here.
        /// </summary>
        public byte GetIdByte(short index) {
            return getActiveID_byte(index);
        }
        /// <summary>
        /// The part number is exposed one character per call, so callers must loop over indexes
        /// themselves; no end marker is handled here, unlike getDeviceName below.
        /// </summary>
        public char GetPartNumberChar(ushort index) {
            return getPartNumberString_char(index);
        }

        /// <summary>
        /// The path is handed to the native library one character at a time, using indices 0
        /// upward. Index 255 with a NUL character then marks the end and triggers the load. A null
        /// path throws before any native call is made.
        /// </summary>
        public bool LoadConfigFromFile(string configFilePath) {
            // Per-character status codes are ignored; only the terminating call decides success.
            // The loop counter is a short because readDevCfgFmFile_char takes a short index.
            for(short i = 0; i < configFilePath.Length; i++) {
                readDevCfgFmFile_char(i, configFilePath[i]);
            }
            // Any nonzero return from the terminating call counts as success, the same convention
            // Connect uses.
            var status = readDevCfgFmFile_char(255, (char)0) != 0;
            if(status) {
                // WriteCfg runs only after a successful load, and its nonzero return is also
                // treated as success. So the result is true only when both steps succeed: a failed
                // load skips the write and gives false, and a successful load with a failed write
                // also gives false.
                status = WriteCfg() != 0;
            }
            return status;
        }

        public string GetGeneralDeviceLogInfo() {
            // Builds one log line from four native reads; for example, a device type of 1, a LUID
            // of 7, a device ID of 3 and a product of 2 give "RFIDeas info, DeviceType: 1; LUID:
            // 7; DeviceID: 3; Product: 2; ". It uses rf_GetDevType, not the separately declared
            // GetDevType.
            return $"RFIDeas info, DeviceType: {rf_GetDevType()}; LUID: {GetLUID()}; DeviceID: {GetDID()}; Product: {GetProduct()}; ";
        }

        /// <summary>
        /// Static, unlike the other readers, so it can be called without an instance. It reads
        /// characters at indexes 0 to 126 and stops at the first NUL, so the name is at most 127
        /// characters long. If index 0 is NUL, the result is the empty string. For example,
        /// characters 'R', 'x', '\0' give "Rx".
        /// </summary>
        public static string getDeviceName() {
            string name = "";
            // The fixed 127 limit bounds the loop even if the library never returns a NUL
            // character.
            for(short i = 0; i < 127; i++) {
                char val = getDevName_char(i);
                if(val == '\0')
                    break;
                name += val;
            }
            return name;
        }

        #region PInvoke

        /// <summary>
        /// Every declaration in this region binds a native function of the same name from DLL_PATH
        /// with default marshalling: no CharSet, entry point or calling convention is given. A
        /// missing export therefore fails only when that method is first called, not when the class
        /// loads.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetCardPriority();

        /// <summary>
        /// Its ushort result is logged as azerty in LogReaderConfigInfo.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetAZERTYShiftLock();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetExtendedPrecisionMath();

        /// <summary>
        /// Read for each slot by LogReaderConfigInfo and logged as iExOutFormat.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iExOutputFormat();
        
        /// <summary>
        /// Takes the same index and character pair that LoadConfigFromFile sends for each path
        /// character and for its index 255 NUL terminator; a nonzero return from that final call is
        /// what LoadConfigFromFile treats as a successful load.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort readDevCfgFmFile_char(short index, char c);

        /// <summary>
        /// Same index and character shape as readDevCfgFmFile_char, so a path would be passed to it
        /// the same way, one character per call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort writeDevCfgToFile_char(short index, char c);
        
        /// <summary>
        /// Returns a ushort status like most setters in this region; the count is passed as a byte.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort BeepNow(byte count, ushort Int32Beep);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort ComDisconnect();
        /// <summary>
        /// Returns a short even though SetActConfig takes a byte; LogReaderConfigInfo casts between
        /// the two when it restores the slot.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetActConfig();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetActDev();

        /// <summary>
        /// Returns int; LogReaderConfigInfo formats it in hexadecimal.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetCardType();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetDID();

        /// <summary>
        /// Backs GetDeviceCount, which widens the short result to int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetDevCnt();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetDevType();

        /// <summary>
        /// Used both by GetDeviceUserID and by GetGeneralDeviceLogInfo.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetLUID();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetLastLibErr();

        /// <summary>
        /// LogReaderConfigInfo uses this value as the last slot number to read, including that
        /// slot.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetMaxConfig();

        /// <summary>
        /// Returns uint, the only product-related value here with no sign; it is written as-is into
        /// GetGeneralDeviceLogInfo's line.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern uint GetProduct();

        /// <summary>
        /// The two short arguments are passed through unchanged; neither is used inside this class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short GetQueuedID(short clearUID, short clearHold);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int GetQueuedID_index(short index);

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern uint GetSN();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort GetUnsupportedProductErrorCode();

        /// <summary>
        /// bool here marshals with the default four-byte Boolean, both as argument and as return
        /// value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern bool HaltKBSends(bool bHalt);


        /// <summary>
        /// LogReaderConfigInfo calls this after every SetActConfig, so the config getters in that
        /// loop read the slot just selected.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort ReadCfg();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort ResetFactoryDflts();
        /// <summary>
        /// Also returns bool with default four-byte marshalling, like SaveUserDflts below.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern bool ResetUserDflts();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern bool SaveUserDflts();
        /// <summary>
        /// Takes a byte slot number, which limits slot numbers passed from managed code to 0 to
        /// 255.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetActConfig(byte n);
        /// <summary>
        /// Backs SetActiveDevice; the short index is passed through unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetActDev(short iNdx);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetCardType(ushort cardType);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetComSrchRange(ushort iMin, ushort iMax);

        /// <summary>
        /// Called once from the constructor with all bits set; the uint argument is passed without
        /// conversion.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetConnectProduct(uint bits);

        /// <summary>
        /// Called once from the constructor with 0, before any connect attempt.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetDevTypeSrch(short iSrchType);
        /// <summary>
        /// Backs SetDeviceUserID, which calls WriteCfg right after it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort SetLUID(short LUID);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern void SetUnsupportedProductErrorCode(ushort v);
        /// <summary>
        /// Called both by Disconnect and at the start of every Connect.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort USBDisconnect();
        /// <summary>
        /// As the existing summary states, 0 means OK for this call, which is the reverse of the
        /// nonzero-is-success rule this class applies to usbConnect, the config load and WriteCfg.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        /// <summary>
        /// Set ASCII Command Protocol usage setting
        /// </summary>
        /// <param name="useACP">true=use ACP, false=use default Protocol.</param>
        /// <returns>0 = OK; other = error</returns>
        public static extern ushort UseAsciiCommandProtocol(short useACP);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort VirtualComSearchRange(ushort iMin, ushort iMax);
        /// <summary>
        /// Its ushort result is treated as success when nonzero by LoadConfigFromFile and is
        /// discarded by SetDeviceUserID.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort WriteCfg();
        /// <summary>
        /// The COM-port connect calls are declared next to usbConnect, but Connect only ever uses
        /// the USB path.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort comConnect();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort comConnectPort(ushort iPort);
        /// <summary>
        /// The card data is exposed like the ID: one call fills it, and getActiveCardData_byte
        /// below reads it a byte at a time by index.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort getActiveCardData();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort getActiveCardData_byte(short index);

        /// <summary>
        /// Called by GetIdNumBitsLegacy with the caller's buffer limit.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getActiveID(short wBufMaxSz);

        /// <summary>
        /// Called by GetIdNumBits with the caller's buffer limit; same signature as getActiveID.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getActiveID32(short wBufMaxSz);

        /// <summary>
        /// Returns one byte of the fetched ID per call; GetIdByte passes the index through
        /// unchanged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern byte getActiveID_byte(short index);
        /// <summary>
        /// The getBprRlyCtrl getters read fields by name one at a time, each as a short; the
        /// setters with the same suffixes appear later in this region.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_bVolatile();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iBeeperState();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iPad0();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iPad3();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iPad4();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iPad5();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iPad6();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getBprRlyCtrl_iRelayState();
        /// <summary>
        /// The getCfgFlags, getCfgFlags2 and getCfgFlags3 getters each return one flag as a short.
        /// LogReaderConfigInfo treats any nonzero value as set when it builds the formatter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bBeepID();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bDspHex();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bRevBytes();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bRevWiegBits();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bUseInvDataF();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bUseLeadChrs();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_bWiegInvData();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags2_iPad7();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bLowerCaseHex();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags3_bNotBootDev();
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
        public static extern short getCfgFlags_bSndOnRx();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bStripFac();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getCfgFlags_bUseDelFac2Id();

        /// <summary>
        /// Read by getDeviceName up to the first NUL or 127 characters; the char return uses the
        /// default char marshalling.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern char getDevName_char(short index);
        /// <summary>
        /// The getIDBitCnts getters report bit counts for the active slot; iIDBitCnt is the split
        /// point used for both the facility and ID slices in LogReaderConfigInfo.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iIDBitCnt();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iLeadParityBitCnt();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iPad4();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iPad5();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iPad6();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iPad7();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iTotalBitCnt();

        /// <summary>
        /// Used to get Trailing parity bit count in RFIDEAS reader.
        /// </summary>
        /// <returns>Trailing parity bit count (0-127)</returns>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDBitCnts_iTrailParityBitCnt();
        /// <summary>
        /// The getIDDispParms2 getters return key codes and counts as shorts; LogReaderConfigInfo
        /// turns the iLeadChr codes into characters with RfideasUsbHidCodeToCharLookup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iCrdGnChr0();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iCrdGnChr1();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChr0();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChr1();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChr2();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iLeadChrCnt();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iPad6();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms2_iPad7();
        /// <summary>
        /// The getIDDispParms3 getters mirror the getIDDispParms2 layout for the trailing
        /// characters: three codes plus a count.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iPad4();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iPad5();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iPad6();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iPad7();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChr0();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChr1();


        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChr2();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms3_iTrailChrCnt();

        /// <summary>
        /// The getIDDispParms getters cover display lengths and delimiters; iFACIDDelim is a key
        /// code that only becomes a character through the lookup table.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iELDelim();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iFACDispLen();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iFACIDDelim();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iIDDispLen();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iPad4();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iPad5();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iPad6();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getIDDispParms_iPad7();
        /// <summary>
        /// The LED control getters are declared field by field, each returning a short, in the same
        /// style as the beeper and relay getters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_bAppCtrlsLED();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_bVolatile();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_iGrnLEDState();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_iPad3();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_iPad4();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_iPad5();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_iPad6();

        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLEDCtrl_iRedLEDState();
        /// <summary>
        /// The three version parts are combined by GetLibraryVersion in major, minor, build order,
        /// not in the order declared here.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLibraryVersion_Build();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLibraryVersion_Major();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getLibraryVersion_Minor();
        /// <summary>
        /// Takes a ushort index, unlike getDevName_char's short index; GetPartNumberChar passes it
        /// through.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern char getPartNumberString_char(ushort index);
        /// <summary>
        /// The getTimeParms getters each return one timing field as a short; none are read by the
        /// instance methods above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iBitStrmTO();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iIDHoldTO();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iIDLockOutTm();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iPad5();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iPad6();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iTPCfgFlg3();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iUSBKeyPrsTm();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short getTimeParms_iUSBKeyRlsTm();
        /// <summary>
        /// The pcSwipe functions mostly take a field or index number and return a ushort; the
        /// getters and setters come in matching pairs with the same field suffix.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeClearDataAvailable();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeClearOverrun();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetBeeper(ushort i);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldEnable(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldIgnoreLRC(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldKeyCount(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldKeydata(ushort field, ushort kindex);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldLength(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldMagField(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldOffset(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldShowLRC(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldShowSepSen(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldSkip(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldTerm(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetFieldTrack(ushort field);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetLED(ushort i);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern uint pcSwipeGetSystemCardsRead();
        /// <summary>
        /// Returns int and takes an int index, unlike the ushort-based pcSwipe calls around it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern int pcSwipeGetSystemInternalCount(int index);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern uint pcSwipeGetSystemUptime();
        /// <summary>
        /// Returns one track byte per call, selected by track, an ascii-conversion flag and an
        /// index, so callers must loop to read a whole track.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern byte pcSwipeGetTrackData_BYTE(ushort track, ushort toAscii, ushort index);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeGetTrackEnables();
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeIsDataAvailable();
        /// <summary>
        /// Takes four ushort settings in a single call instead of one field per call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetActiveID(ushort track, ushort magField, ushort offset, ushort term);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetBeeper(ushort i, ushort count, ushort Int32Beep);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldEnable(ushort field, ushort enable);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldIgnoreLRC(ushort field, ushort enable);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldKeyCount(ushort field, byte nKeys);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldKeydata(ushort field, ushort kindex, ushort value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldLength(ushort field, ushort length);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldMagField(ushort field, ushort fieldNo);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldOffset(ushort field, ushort byteOfs);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldShowLRC(ushort field, ushort enable);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldShowSepSen(ushort field, ushort enable);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldSkip(ushort field, ushort enable);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldTerm(ushort field, ushort term);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetFieldTrack(ushort field, ushort trackNo);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetLED(ushort i, ushort v);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort pcSwipeSetTrackEnables(ushort trackEnables);

        /// <summary>
        /// Used by GetGeneralDeviceLogInfo for its DeviceType field instead of GetDevType.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern short rf_GetDevType();
        /// <summary>
        /// Each setter from here on takes the new value as a short and returns a ushort status; the
        /// names pair with the getters above.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_bVolatile(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iBeeperState(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iPad0(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iPad3(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iPad4(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iPad5(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setBprRlyCtrl_iRelayState(short value);
        /// <summary>
        /// The setCfgFlags setters mirror the getCfgFlags getters one to one.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bBeepID(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bDspHex(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bRevBytes(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bRevWiegBits(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bUseInvDataF(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bUseLeadChrs(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_bWiegInvData(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags2_iPad7(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bLowerCaseHex(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bNotBootDev(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bPrxProEm(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bSndSFFC(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bSndSFID(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bSndSFON(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bUse64Bit(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags3_bUseNumKP(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bFixLenDsp(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bFrcBitCntEx(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bHaltKBSnd(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bNoUseELChar(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bSndFac(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bSndOnRx(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bStripFac(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setCfgFlags_bUseDelFac2Id(short value);
        /// <summary>
        /// The setIDBitCnts setters change the same fields that LogReaderConfigInfo reads with
        /// getIDBitCnts.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iIDBitCnt(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iLeadParityBitCnt(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iPad4(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iPad5(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iPad7(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iTotalBitCnt(short value);

        /// <summary>
        /// Used to set Trailing parity bit count in RFIDEAS reader.
        /// </summary>
        /// <param name="value">Trailing parity bit count (0-127)</param>
        /// <returns>0 = OK; other = error</returns>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDBitCnts_iTrailParityBitCnt(short value);
        /// <summary>
        /// The setIDDispParms2 setters take key codes; values written here are what the lookup
        /// table must resolve when a formatter is built.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iCrdGnChr0(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iCrdGnChr1(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iLeadChr0(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iLeadChr1(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iLeadChr2(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iLeadChrCnt(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms2_iPad7(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iPad4(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iPad5(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iPad7(short value);
        /// <summary>
        /// Trailing character codes and their count are set separately; LogReaderConfigInfo reads
        /// only as many codes as the count allows.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iTrailChr0(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iTrailChr1(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iTrailChr2(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms3_iTrailChrCnt(short value);
        /// <summary>
        /// The setIDDispParms setters mirror the getIDDispParms getters, including iFACIDDelim,
        /// which is also stored as a key code.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iELDelim(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iFACDispLen(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iFACIDDelim(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iIDDispLen(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iPad4(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iPad5(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setIDDispParms_iPad7(short value);
        /// <summary>
        /// LED control setters, one per field, each returning a ushort status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_bAppCtrlsLED(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_bVolatile(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_iGrnLEDState(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_iPad3(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_iPad4(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_iPad5(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setLEDCtrl_iRedLEDState(short value);
        /// <summary>
        /// Timing setters, one per field, matching the getTimeParms getters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iBitStrmTO(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iIDHoldTO(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iIDLockOutTm(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iPad5(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iPad6(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iTPCfgFlg3(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iUSBKeyPrsTm(short value);
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort setTimeParms_iUSBKeyRlsTm(short value);
        /// <summary>
        /// Called by Connect after USBDisconnect; Connect treats any nonzero ushort return as a
        /// successful connection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLL_PATH)]
        public static extern ushort usbConnect();

        /// <summary>
        /// Maps key codes to characters for the lead, trailing and delimiter settings in
        /// LogReaderConfigInfo; codes not listed make TryGetValue fail, so those characters are
        /// skipped. Lowercase letters run from 4 ('a') to 29 ('z') and the digits from 30 to 39.
        /// The capital letters sit 128 above their lowercase codes, so 132 is 'A', and 158 to 167
        /// hold the symbols that pair with 30 to 39. It is a public, static, mutable field, so
        /// changes made by any caller affect every later formatter build.
        /// </summary>
        public static System.Collections.Generic.Dictionary<short, char> RfideasUsbHidCodeToCharLookup = new System.Collections.Generic.Dictionary<short, char>() {
          {4,'a'},
          {5,'b'},
          {6,'c'},
          {7,'d'},
          {8,'e'},
          {9,'f'},
          {10,'g'},
          {11,'h'},
          {12,'i'},
          {13,'j'},
          {14,'k'},
          {15,'l'},
          {16,'m'},
          {17,'n'},
          {18,'o'},
          {19,'p'},
          {20,'q'},
          {21,'r'},
          {22,'s'},
          {23,'t'},
          {24,'u'},
          {25,'v'},
          {26,'w'},
          {27,'x'},
          {28,'y'},
          {29,'z'},
          {30,'1'},
          {31,'2'},
          {32,'3'},
          {33,'4'},
          {34,'5'},
          {35,'6'},
          {36,'7'},
          {37,'8'},
          {38,'9'},
          {39,'0'},

          {44,' '},
          {45,'-'},
          {46,'='},
          {47,'['},
          {48,']'},
          {49,'\\'},
          {50,' '},
          {51,';'},
          {52,'\''},
          {53,'`'},
          {54,','},
          {55,'.'},
          {56,'/'},

          {84,'/'},
          {85,'*'},
          {86,'-'},
          {87,'+'},
          {89,'1'},
          {90,'2'},
          {91,'3'},
          {92,'4'},
          {93,'5'},
          {94,'6'},
          {95,'7'},
          {96,'8'},
          {97,'9'},
          {98,'0'},
          {99,'.'},

          {132,'A'},
          {133,'B'},
          {134,'C'},
          {135,'D'},
          {136,'E'},
          {137,'F'},
          {138,'G'},
          {139,'H'},
          {140,'I'},
          {141,'J'},
          {142,'K'},
          {143,'L'},
          {144,'M'},
          {145,'N'},
          {146,'O'},
          {147,'P'},
          {148,'Q'},
          {149,'R'},
          {150,'S'},
          {151,'T'},
          {152,'U'},
          {153,'V'},
          {154,'W'},
          {155,'X'},
          {156,'Y'},
          {157,'Z'},
          {158,'!'},
          {159,'@'},
          {160,'#'},
          {161,'$'},
          {162,'%'},
          {163,'^'},
          {164,'&'},
          {165,'*'},
          {166,'('},
          {167,')'},


          {172,' '},
          {173,'_'},
          {174,'+'},
          {175,'{'},
          {176,'}'},
          {177,'|'},
          {179,':'},
          {180,'"'},
          {181,'~'},
          {182,'<'},
          {183,'>'},
          {184,'?'}
        };
        #endregion
    }
}
