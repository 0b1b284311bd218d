/*
 * Decodes one camera's health report into typed fields, and turns the reports of all cameras into
 * a log table and into pass or fail conditions. ExtractFromHealthPayload fills an instance from a
 * byte payload of code and value records. It scales ADC counts to volts and the temperature word
 * to degrees, and casts status words to the flag enums below. The static LogInfo and
 * CheckForInitializeFailures then work across all cameras' reports, and only the instance whose
 * CameraId is 1 supplies the system status and sync test results to both. CheckForHardInitFailure
 * and the private calibration check each read one camera's SelfStatus.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class CameraHealthInfo
    {
        /// <summary>
        /// One bit per drawer, D1 in bit 0 through D14 in bit 13, filled from the
        /// DrawerTrainingStatus code; for example a raw value of 5 prints as "D1, D3" in LogInfo.
        /// </summary>
        [Flags]
        public enum UntrainedDrawerStatusFlags
        {
            None = 0,
            D1 = 1,
            D2 = 2,
            D3 = 4,
            D4 = 8,
            D5 = 16,
            D6 = 32,
            D7 = 64,
            D8 = 128,
            D9 = 256,
            D10 = 512,
            D11 = 1024,
            D12 = 2048,
            D13 = 4096,
            D14 = 8192
        }

        // These values coordinate with those on the camera side in "ImageTypes.h"
        [Flags]
        public enum CameraOperationalOptions
        {
            None = 0,
            ZoomID = 1 << 0,
        }

        /// <summary>
        /// Filled from the CameraStatusHigh code. IndicatesCalibrationRequired tests four of these
        /// bits and CheckForHardInitFailure tests CameraInitFailed; the remaining bits only appear
        /// in LogInfo.
        /// </summary>
        [Flags]
        public enum CameraSelfStatusFlags
        {
            None = 0,
            NoIdDefined = 1 << 0,

            // These values are set at camera power up
            NoSystemConfig = 1 << 1,
            NoCameraSettings = 1 << 2,
            NoDewarpTable = 1 << 3,
            NoDrawerRcpData = 1 << 4,
            NoRoiDefined = 1 << 5,
            CameraInitFailed = 1 << 6,
            PcConnectFailed = 1 << 7,
            TemperatureHigh = 1 << 8,
            BadCameraVoltage = 1 << 9,   // Any pertinent voltage check failed---see CheckForBadVoltages()
            NoAuditOptions = 1 << 10,

            NoOffsets = 1 << 11,
            SyncTestFailure = 1 << 12,

            // Some other associated flags are defined in the firmware...but not used in PC also
            NoFrameCutIns = 1 << 13
        }

        /// <summary>
        /// Filled from the CameraStatusLow code and read only from camera 1. Bit 0 has no member,
        /// so a value with bit 0 set prints as a plain number rather than member names. Any nonzero
        /// value, that bit included, fails CheckForInitializeFailures.
        /// </summary>
        [Flags]
        public enum CameraSystemStatusFlags
        {
            None = 0,
            // These bits indicate a PROBLEM with the joint communication of each
            // camera in the system. If any are set, something wasn't initialized,
            // a camera wasn't found, or a camera isn't communicating.
            CommFailedCam2 = 1 << 1,
            CommFailedCam3 = 1 << 2,
            CommFailedCam4 = 1 << 3,
            CommFailedCam5 = 1 << 4,
            CommFailedCam6 = 1 << 5
        }

        /// <summary>
        /// These health info parameters are accessible when the reference board is
        /// enabled (J8.3 and J8.4 jumpered) and are meant for diagnostic purposes only.
        /// </summary>

        public int CameraId;
        /// <summary>
        /// Assembled from two 16-bit halves: SerialNumberLSB goes into bits 0 to 15 and
        /// SerialNumberMSB into bits 16 to 31. Both are OR-ed in, so the halves may arrive in
        /// either order.
        /// </summary>
        public int SerialNumber;
        public int BoardVersion;
        /// <summary>
        /// Each voltage field holds volts after scaling by CAM_ADC_COUNTS_TO_VOLTS, some of them
        /// doubled (see ExtractFromHealthPayload), and stays 0.0 if its code never arrives.
        /// </summary>
        public double Voltage_3_3;
        public double Voltage_1_8;
        public double Voltage_1_2;
        public double Voltage_Vdd_1_8;
        public double Voltage_Vaa_2_8;
        public double Voltage_Vccto_2_8;
        public double V3_3CurrentMonitorHi;
        public double V1_2VdspMonitor;

        /// <summary>
        /// Temperature is a simple conversion of the ambient temperate sensor, measured
        /// in degrees Celsius.
        /// </summary>
        public double Temperature_DegC;

        /// <summary>
        /// Reset to None by each SyncTestFlags record, then set from that record's two one-byte
        /// failure numbers.
        /// </summary>
        public SyncTestFailureFlags SyncTestFlags;
        public CameraOperationalOptions OptionsEnabled;
        public UntrainedDrawerStatusFlags UntrainedDrawers;
        public CameraSelfStatusFlags SelfStatus;
        public CameraSystemStatusFlags SystemStatus;

        /// <summary>
        /// 2 / 2^16 = 2 / 65536, about 30.5 microvolts per count. A raw 32768 becomes 1.0 V, and
        /// the largest count 65535 stays just under 2.0 V before any doubling.
        /// </summary>
        private readonly double CAM_ADC_COUNTS_TO_VOLTS = 2 / Math.Pow(2, 16);

        /// <summary>
        /// Starts at zero because both serial number halves are OR-ed into it rather than assigned.
        /// </summary>
        public CameraHealthInfo()
        {
            SerialNumber = 0;
        }

        /// <summary>
        /// Reads byte 0 as the camera index, then repeats three-byte records: a CameraHealthCodes
        /// byte followed by a 16-bit little-endian value. Bytes after the first must form whole
        /// records. A trailing one or two bytes make the value reads run past the end and throw
        /// IndexOutOfRangeException, and so does an empty payload. Fields whose code is absent keep
        /// their values, so a second call on the same instance updates only the codes it carries.
        /// </summary>
        public void ExtractFromHealthPayload(byte[] payload)
        {
            var index = 0;
            // Byte 0 counts from zero, so 0 gives CameraId 1, the id that LogInfo and
            // CheckForInitializeFailures treat as the source of system-wide status.
            CameraId = payload[index++] + 1;
            while (index < payload.Length)
            {
                CameraHealthCodes camParam = (CameraHealthCodes)payload[index++];
                // C# evaluates operands left to right, so the first byte read is the low half:
                // bytes 0x34 then 0x12 give 0x1234 (4660).
                var val = (ushort)(payload[index++] | (payload[index++] << 8));
                switch (camParam)
                {
                    case CameraHealthCodes.BoardVersion:
                        BoardVersion = val;
                        break;
                    case CameraHealthCodes.C1_2VDSPMonitor:
                        V1_2VdspMonitor = val * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C1_2VMonitor:
                        Voltage_1_2 = val * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C1_8VMonitor:
                        Voltage_1_8 = val * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C3_3VCurrentMonitorHigh:
                        // The doubled readings scale twice as much per count: a raw 26000 gives
                        // 26000 × 2 × 2 / 65536 ≈ 1.587 V.
                        V3_3CurrentMonitorHi = val * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.C3_3VMonitor:
                        Voltage_3_3 = val * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.CameraStatusLow:
                        // The low status word feeds SystemStatus and the high status word feeds
                        // SelfStatus.
                        SystemStatus = (CameraSystemStatusFlags)val;
                        break;
                    case CameraHealthCodes.CameraStatusHigh:
                        SelfStatus = (CameraSelfStatusFlags)val;
                        break;
                    case CameraHealthCodes.CameraVAAMonitor:
                        Voltage_Vaa_2_8 = val * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.CameraVCCTOMonitor:
                        Voltage_Vccto_2_8 = val * 2 * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.CameraVDDMonitor:
                        Voltage_Vdd_1_8 = val * CAM_ADC_COUNTS_TO_VOLTS;
                        break;
                    case CameraHealthCodes.DrawerTrainingStatus:
                        UntrainedDrawers = (UntrainedDrawerStatusFlags)val;
                        break;
                    case CameraHealthCodes.OptionEnableFlags:
                        OptionsEnabled = (CameraOperationalOptions)val;
                        break;
                    case CameraHealthCodes.SerialNumberLSB:
                        // OR keeps bits set by earlier records, and nothing here clears them, so a
                        // second payload on the same instance merges its serial bits with the
                        // first payload's.
                        SerialNumber |= val;
                        break;
                    case CameraHealthCodes.SerialNumberMSB:
                        SerialNumber |= val << 16;
                        break;
                    case CameraHealthCodes.SyncTestFlags:
                        // Each byte holds a failure number from 1 to 6, which maps to the flag
                        // value 1 << (n - 1); 0 means no failure. For val 0x0302 the low byte 2
                        // gives value 2 and the high byte 3 gives value 4, so the flags combine to
                        // value 6.
                        SyncTestFlags = SyncTestFailureFlags.None;
                        var lowByteVal = val & 0xff;
                        var highByteVal = (val >> 8) & 0xff;

                        if (lowByteVal != 0)
                        {
                            if (lowByteVal <= 6)
                            {
                                SyncTestFlags = (SyncTestFailureFlags)(1 << (lowByteVal - 1));
                            }
                            else
                            {
                                Log.Write(Log.Type.Error, $"Invalid low byte in camera sync health payload: {val:X}");
                                // A low byte above 6 sets Undefined, but a valid high byte is
                                // still OR-ed onto it below.
                                SyncTestFlags = SyncTestFailureFlags.Undefined;
                            }
                        }

                        if (highByteVal != 0)
                        {
                            if (highByteVal <= 6)
                            {
                                SyncTestFlags |= (SyncTestFailureFlags)(1 << (highByteVal - 1));
                            }
                            else
                            {
                                Log.Write(Log.Type.Error, $"Invalid high byte in camera sync health payload: {val:X}");
                                // An invalid high byte replaces everything with Undefined,
                                // including a valid flag from the low byte.
                                SyncTestFlags = SyncTestFailureFlags.Undefined;
                            }
                        }

                        break;
                    case CameraHealthCodes.Temperature:
                        // The raw value counts 1/256 degree, so 0x1A80 (6784) gives 26.5 °C.
                        Temperature_DegC = val / 256.0;
                        break;
                    // These codes are consumed without being stored, so they never reach the
                    // default case and are not logged as unknown.
                    case CameraHealthCodes.PatternCheckLow:
                        // Value not stored currently
                        break;
                    case CameraHealthCodes.PatternCheckHigh:
                        // Value not stored currently
                        break;
                    // The record's two value bytes were already read, so decoding carries on with
                    // the next record.
                    default:
                        Log.Write(Log.Type.Error, $"Unknown health status from camera {CameraId} code {camParam} value {val}");
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a text table with a 24-character right-aligned label column and then one
        /// 12-character column per camera, in sequence order. The sequence is enumerated once per
        /// row, so a lazily built sequence is re-evaluated each time and must yield the same
        /// cameras in the same order every time.
        /// </summary>
        public static string LogInfo(IEnumerable<CameraHealthInfo> allHealthInfo)
        {
            var logInfo = new StringBuilder();

            logInfo.AppendLine("Camera Health Info Summary:");
            // A null or empty sequence returns only the heading and this note, which also keeps
            // the First() calls below from throwing.
            if (allHealthInfo == null || allHealthInfo.Count() == 0)
            {
                logInfo.AppendLine("No information provided for logging");
                return logInfo.ToString();
            }
            logInfo.Append($"{"CameraId",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.CameraId,12}")));

            logInfo.Append($"\n{"BoardVersion",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.BoardVersion,12}")));

            logInfo.Append($"\n{"SerialNumber",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.SerialNumber,12}")));

            logInfo.Append($"\n{"Temperature_DegC",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Temperature_DegC,12:0.0}")));

            logInfo.Append($"\n{"Voltage_3_3",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Voltage_3_3,12:0.000}")));

            logInfo.Append($"\n{"Voltage_1_8",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Voltage_1_8,12:0.000}")));

            logInfo.Append($"\n{"Voltage_1_2",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Voltage_1_2,12:0.000}")));

            logInfo.Append($"\n{"Voltage_Vdd_1_8",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Voltage_Vdd_1_8,12:0.000}")));

            logInfo.Append($"\n{"Voltage_Vaa_2_8",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Voltage_Vaa_2_8,12:0.000}")));

            logInfo.Append($"\n{"Voltage_Vccto_2_8",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.Voltage_Vccto_2_8,12:0.000}")));

            logInfo.Append($"\n{"V3_3CurrentMonitorHi",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.V3_3CurrentMonitorHi,12:0.000}")));

            logInfo.Append($"\n{"V1_2VdspMonitor",24}");
            logInfo.Append(string.Join("", allHealthInfo.Select(x => $"{ x.V1_2VdspMonitor,12:0.000}")));

            logInfo.Append($"\n{"--SelfStatus--",24}");
            // Self status differs per camera, so each camera gets its own line with its flag
            // names.
            foreach (var camHealthInfo in allHealthInfo)
            {
                logInfo.Append($"\n{"Camera " + camHealthInfo.CameraId.ToString(),24}");
                logInfo.Append($"    {camHealthInfo.SelfStatus}");
            }

            // System status and sync results are printed only for camera 1; if no entry has
            // CameraId 1, both rows are left out.
            var cam1 = allHealthInfo.Where(h => h.CameraId == 1).FirstOrDefault();
            if (cam1 != null)
            {
                logInfo.Append($"\n{"--SystemStatus--",24}");
                logInfo.Append($"    {cam1.SystemStatus}");

                logInfo.Append($"\n{"SyncTestFlags",24}");
                logInfo.Append($"    {cam1.SyncTestFlags}");
            }

            logInfo.Append($"\n{"OptionsEnabled",24}");
            // When every camera reports the same options, a single value is printed; otherwise
            // each camera gets its own line. UntrainedDrawers below follows the same rule.
            var firstOptions = allHealthInfo.First().OptionsEnabled;
            if (allHealthInfo.All(x => x.OptionsEnabled == firstOptions))
            {
                logInfo.Append($"    {firstOptions}");
            }
            else
            {
                foreach (var camHealthInfo in allHealthInfo)
                {
                    logInfo.Append($"\n{"Camera " + camHealthInfo.CameraId.ToString(),24}");
                    logInfo.Append($"    {camHealthInfo.OptionsEnabled}");
                }
            }

            logInfo.Append($"\n{"UntrainedDrawers",24}");
            var firstTraining = allHealthInfo.First().UntrainedDrawers;
            if (allHealthInfo.All(x => x.UntrainedDrawers == firstTraining))
            {
                logInfo.Append($"    {firstTraining}");
            }
            else
            {
                foreach (var camHealthInfo in allHealthInfo)
                {
                    logInfo.Append($"\n{"Camera " + camHealthInfo.CameraId.ToString(),24}");
                    logInfo.Append($"    {camHealthInfo.UntrainedDrawers}");
                }
            }

            return logInfo.ToString();
        }

        /// <summary>
        /// Checks in priority order and returns only the first problem it finds: camera 1 sync
        /// failure, then camera 1 system status, then missing calibration on any camera, and
        /// otherwise Success. A null list throws.
        /// </summary>
        public static ConditionInfo CheckForInitializeFailures(IEnumerable<CameraHealthInfo> allHealthInfo)
        {
            // A missing camera 1 is not an error here: both camera-1 checks are skipped and only
            // the calibration check runs.
            var cam1Health = allHealthInfo.FirstOrDefault(i => i.CameraId == 1);

            if (cam1Health != null)
            {
                if (cam1Health.SyncTestFlags != SyncTestFailureFlags.None)
                {
                    return new ConditionInfo(ConditionCodes.CamSyncTestFailure, ConditionLocations.Cameras, cam1Health.SyncTestFlags.ToString());
                }

                if (cam1Health.SystemStatus != CameraSystemStatusFlags.None)
                {
                    return new ConditionInfo(ConditionCodes.CamSystemStatus, ConditionLocations.Cameras, cam1Health.SystemStatus.ToString());
                }
            }

            // One camera needing calibration is enough to return CalibrationDataMissing for the
            // whole set.
            if (allHealthInfo.Any(i => i.IndicatesCalibrationRequired()))
            {
                return new ConditionInfo(ConditionCodes.CalibrationDataMissing, ConditionLocations.Cameras);
            }

            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.Cameras);
        }

        /// <summary>
        /// True when any of these four self-status bits is set; CameraInitFailed and the other bits
        /// do not count here.
        /// </summary>
        private bool IndicatesCalibrationRequired()
        {
            const CameraSelfStatusFlags TEST_FLAGS = CameraSelfStatusFlags.NoDrawerRcpData |
                                                     CameraSelfStatusFlags.NoCameraSettings |
                                                     CameraSelfStatusFlags.NoFrameCutIns |
                                                     CameraSelfStatusFlags.NoDewarpTable;

            if ((SelfStatus & TEST_FLAGS) != 0) return true;

            return false;
        }

        /// <summary>
        /// Looks only at CameraInitFailed, and a failure names the camera by its id, for example
        /// "Camera: 3".
        /// </summary>
        public ConditionInfo CheckForHardInitFailure()
        {
            if (SelfStatus.HasFlag(CameraSelfStatusFlags.CameraInitFailed))
            {
                return new ConditionInfo(ConditionCodes.CamInitFail, ConditionLocations.CameraModule, $"Camera: {CameraId}");
            }

            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.CameraModule);
        }
    }
}
