/*
 * Holds the expected version and checksum of five firmware images, loaded once when an instance is
 * built. Loading first fills every value with the built-in FirmwareConsts defaults. It then
 * locates the firmware config XML through FileTypesLocator and overwrites only the values whose
 * elements it finds. Any failure, such as a missing directory or file, malformed XML or a bad hex
 * value, resets all ten values to the defaults and leaves FileReadSuccess false. LogInfo prints
 * the values as four-digit hex for the log.
 */
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ToolControlHardware;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// file provides information about the most recent firmware the software is capabale
    /// of updating, provided the firmware passes the Checksum.  All values are hex
    /// so the format is "XXXX" where X is a hex digit.
    /// </summary>
    [Serializable]
    public class FirmwareVersions
    {
        /// <summary>
        /// Versions and checksums are 16-bit; a file entry above FFFF overflows ushort parsing, and
        /// that throw sends the whole load back to defaults.
        /// </summary>
        public ushort CameraVersion { get; private set; }
        public ushort LockBoardVersion { get; private set; }
        public ushort BatteryControlVersion { get; private set; }
        public ushort LockBoardPiVersion { get; private set; }
        public ushort LockBoardPiLinuxVersion { get; private set; }

        public ushort CameraChecksum { get; private set; }
        public ushort LockBoardChecksum { get; private set; }
        public ushort BatteryControlChecksum { get; private set; }
        public ushort LockBoardPiChecksum { get; private set; }
        public ushort LockBoardPiLinuxChecksum { get; private set; }

        /// <summary>
        /// True only when the file was read to its end without an exception; false means every
        /// value is a FirmwareConsts default.
        /// </summary>
        public bool FileReadSuccess { get; private set; }

        /// <summary>
        /// "X4" gives uppercase hex padded to four digits, so 0x1A prints as "001A"; every ushort
        /// fits, since its maximum is FFFF.
        /// </summary>
        private readonly string HEX_FORMAT_STRING = "X4";

        /// <summary>
        /// The constructor does file I/O, so each new instance reads the config file again.
        /// </summary>
        public FirmwareVersions() {
            ReadXml();
        }

        public string LogInfo() {
            var builder = new StringBuilder();
            builder.AppendLine("Expected firmware versions: " + (FileReadSuccess ? "!FROM FILE!" : "default"));
            builder.AppendLine("CameraVersion: " + CameraVersion.ToString(HEX_FORMAT_STRING) + " CameraChecksum: " + CameraChecksum.ToString(HEX_FORMAT_STRING));
            builder.AppendLine("LockBoardVersion: " + LockBoardVersion.ToString(HEX_FORMAT_STRING) + " LockBoardChecksum: " + LockBoardChecksum.ToString(HEX_FORMAT_STRING));
            builder.AppendLine("BatteryControlVersion: " + BatteryControlVersion.ToString(HEX_FORMAT_STRING) + " BatteryControlChecksum: " + BatteryControlChecksum.ToString(HEX_FORMAT_STRING));
            builder.AppendLine("LockBoardPiVersion: " + LockBoardPiVersion.ToString(HEX_FORMAT_STRING) + " LockBoardPiChecksum: " + LockBoardPiChecksum.ToString(HEX_FORMAT_STRING));
            builder.AppendLine("LockBoardPiLinuxVersion: " + LockBoardPiLinuxVersion.ToString(HEX_FORMAT_STRING) + " LockBoardPiLinuxChecksum: " + LockBoardPiLinuxChecksum.ToString(HEX_FORMAT_STRING));
            return builder.ToString();
        }

        private void ReadXml() {
            try {
                // Defaults go in before reading, so any element absent from the file keeps its
                // default; a file with only CameraVersion leaves the other nine values from
                // FirmwareConsts.
                AssignDefaultValues();
                // The file path is resolved by file type (FirmwareConfig), not by a fixed name
                // here.
                var typeLocator = new FileTypesLocator(new WcfFileTransferRequest() { Type = FileTypes.FirmwareConfig }, null, false);
                XmlTextReader reader = new XmlTextReader(typeLocator.FullPath);
                // DTD processing is prohibited and the resolver cleared, so the reader neither
                // expands DTD-declared content nor fetches external resources.
                reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                // The using block disposes the reader even when parsing throws partway through.
                using (reader) {
                    ReadXml(reader);
                }
                // Reached only if every read and parse above succeeded.
                FileReadSuccess = true;
            }
            catch (System.IO.DirectoryNotFoundException) {
                // The defaults are reassigned in each catch because earlier parsing may already
                // have overwritten some of them.
                Log.Write("Firmware directory not found, using default values");
                AssignDefaultValues();
            }
            catch (System.IO.FileNotFoundException e) {
                Log.Write("No " + e.FileName + " file found, using default values");
                AssignDefaultValues();
            }
            catch (Exception e) {
                // Covers the remaining failures, such as malformed XML or a FormatException or
                // OverflowException from Parse; the full exception is logged.
                Log.Write(Log.Type.Error, $"Failed reading from file, using defaults: {e}");
                AssignDefaultValues();
            }
        }

        private void AssignDefaultValues() {
            var provider = new System.Globalization.CultureInfo("en-US");

            CameraVersion = ToolControlHardware.FirmwareConsts.CameraVersion;
            CameraChecksum = ToolControlHardware.FirmwareConsts.CameraChecksum;

            LockBoardVersion = ToolControlHardware.FirmwareConsts.LockBoardVersion;
            LockBoardChecksum = ToolControlHardware.FirmwareConsts.LockBoardChecksum;

            BatteryControlVersion = ToolControlHardware.FirmwareConsts.BatteryControlVersion;
            BatteryControlChecksum = ToolControlHardware.FirmwareConsts.BatteryControlChecksum;

            LockBoardPiVersion = ToolControlHardware.FirmwareConsts.LockBoardPiVersion;
            LockBoardPiChecksum = ToolControlHardware.FirmwareConsts.LockBoardPiCheckSum;

            LockBoardPiLinuxVersion = ToolControlHardware.FirmwareConsts.LockBoardPiLinuxVersion;
            LockBoardPiLinuxChecksum = ToolControlHardware.FirmwareConsts.LockBoardPiLinuxChecksum;
        }

        /// <summary>
        /// Walks every node in document order. Element names are matched case-sensitively and at
        /// any depth, unknown elements are ignored, and if a name repeats, its later value wins.
        /// </summary>
        private void ReadXml(XmlTextReader reader) {
            // A fixed en-US culture keeps parsing independent of the machine's regional settings.
            var provider = new System.Globalization.CultureInfo("en-US");
            while (reader.Read()) {
                // Look for element node.
                if (reader.NodeType == System.Xml.XmlNodeType.Element) {

                    if (reader.Name == "CameraVersion") {
                        CameraVersion = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "LockBoardVersion") {
                        LockBoardVersion = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "CameraChecksum") {
                        CameraChecksum = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "LockBoardChecksum") {
                        LockBoardChecksum = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "BatteryControlVersion") {
                        BatteryControlVersion = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "BatteryControlChecksum") {
                        BatteryControlChecksum = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "LockBoardPiVersion") {
                        LockBoardPiVersion = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "LockBoardPiChecksum") {
                        LockBoardPiChecksum = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "LockBoardPiLinuxVersion") {
                        LockBoardPiLinuxVersion = Parse(reader.ReadElementContentAsString(), provider);
                    }
                    else if (reader.Name == "LockBoardPiLinuxChecksum") {
                        LockBoardPiLinuxChecksum = Parse(reader.ReadElementContentAsString(), provider);
                    }
                }
            }
        }

        /// <summary>
        /// HexNumber accepts hex digits with surrounding whitespace but no "0x" prefix; "1A2B"
        /// parses to 6699, while an empty or non-hex string throws FormatException, which ReadXml
        /// catches.
        /// </summary>
        private ushort Parse(string entry, CultureInfo provider) {
            return ushort.Parse(entry, NumberStyles.HexNumber, provider);
        }
    }
}
