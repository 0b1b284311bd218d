/*
 * Decodes lock board health messages into engineering units and keeps the last, maximum and
 * minimum value and a sample count for each channel. HardwareMessageHandler claims only the
 * LockBoardHealth command and passes its payload to ExtractFromHealthPayload. That method walks
 * 3-byte records, each a code byte followed by a little-endian 16-bit value. Each value is scaled
 * per channel and folded into a lazily created MaxMinDouble, and after every eighth record the
 * table from LogInfo is written to the log.
 */
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.LockBoard;
using GuiShared.Device.Hardware.Interfaces;
using System.Text;
using Common;
using System;


namespace ToolControlDevice.Hardware.LockBoard
{
    public class LockBoardHealthInfo : IHardwareMessageHandler
    {
        /// <summary>
        /// Volts per count is 3.3 / 1024 ≈ 0.003223, so a reading of 1023 gives about 3.297 V
        /// before any channel scaling.
        /// </summary>
        private readonly double LOCK_BOARD_ADC_COUNTS_TO_VOLTS = 3.3 / Math.Pow(2.0, 10.0); // 10 bit ADC 3.3 volt ref
        private readonly double LOCK_BOARD_ACCEL_REF_VOLTAGE = 1.65;
        /// <summary>
        /// With these two values, 1.65 V maps to 0 g, and each 0.196 V away from it adds one g.
        /// </summary>
        private readonly double LOCK_BOARD_ACCEL_REF_DIVIDER = 0.196;

        public MaxMinDouble Voltage_Ethernet_2_1;
        public MaxMinDouble Voltage_3_3;
        public MaxMinDouble Voltage_Camera_5;
        public MaxMinDouble Voltage_Lock_5_7;
        public MaxMinDouble PeakAmpsLockCurrent;
        public MaxMinDouble AccelerometerX_G;
        public MaxMinDouble AccelerometerY_G;
        public MaxMinDouble TemperatureDegC;

        /// <summary>
        /// Running statistics for one channel. An instance is only created from a first value, so
        /// Count starts at 1 and Max and Min always hold a real sample.
        /// </summary>
        public class MaxMinDouble
        {
            public double Last;
            public double Max;
            public double Min;
            public int Count;

            public MaxMinDouble(double initialValue)
            {
                Last = initialValue;
                Max = initialValue;
                Min = initialValue;
                Count = 1;
            }

            public void UpdateForNew(double value)
            {
                Last = value;

                Count++;

                if (value > Max)
                {
                    Max = value;
                }

                if (value < Min)
                {
                    Min = value;
                }
            }
        }

        private const int UPDATES_TO_LOG_WRITE_COUNT = 8; // Log when update count reaches this value
        /// <summary>
        /// Counts records, not messages, across all channels, so one message with eight records
        /// triggers exactly one log write.
        /// </summary>
        private int mUpdateCount;
        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            switch (command)
            {
                case HardwareCommands.LockBoardHealth:
                    ExtractFromHealthPayload(payload);
                    break;
                default:
                    return false;
            }

            return true;
        }


        public void ExtractFromHealthPayload(byte[] payload)
        {
            int payloadIterator = 0;

            while (payloadIterator < payload.Length)
            {
                var code = (LockBoardHealthCodes)payload[payloadIterator++];
                // C# evaluates operands left to right, so the first byte read is the low byte:
                // bytes 0x34 then 0x12 give 0x1234 = 4660. Records are read three bytes at a time,
                // so the payload length is expected to be a multiple of three.
                var adc = (UInt16)(payload[payloadIterator++] | (UInt16)(payload[payloadIterator++] << 8));

                switch (code)
                {
                    case LockBoardHealthCodes.EthernetMonitor:
                        // Example: adc 512 gives 512 × 3 × 0.003223 ≈ 4.95 V.
                        UpdateMaxMinDouble(ref Voltage_Ethernet_2_1, adc * 3 * LOCK_BOARD_ADC_COUNTS_TO_VOLTS);    // FPGA has a "/3" switch just for this APC
                        break;
                    case LockBoardHealthCodes.CmosVoltageMonitor:
                        UpdateMaxMinDouble(ref Voltage_3_3, adc * 3 * LOCK_BOARD_ADC_COUNTS_TO_VOLTS);             // FPGA has a "/3" switch just for this APC
                        break;
                    case LockBoardHealthCodes.Camera5VMonitor:
                        UpdateMaxMinDouble(ref Voltage_Camera_5, adc * 3 * LOCK_BOARD_ADC_COUNTS_TO_VOLTS);        // FPGA has a "/3" switch just for this APC
                        break;
                    case LockBoardHealthCodes.Lock5VMonitor:
                        UpdateMaxMinDouble(ref Voltage_Lock_5_7, adc * 3 * LOCK_BOARD_ADC_COUNTS_TO_VOLTS);        // FPGA has a "/3" switch just for this APC
                        break;
                    case LockBoardHealthCodes.LockCurrentMonitor:
                        // Example: adc 256 gives 256 × 3.75 × 0.003223 ≈ 3.09, which is stored as
                        // the lock current value.
                        UpdateMaxMinDouble(ref PeakAmpsLockCurrent, adc * 3.75 * LOCK_BOARD_ADC_COUNTS_TO_VOLTS); // 3.75V = 3.0A
                        break;
                    case LockBoardHealthCodes.AccelerometerX:
                        // Example: adc 512 is 1.65 V, which AccelerometerVoltageToGs turns into 0
                        // g; adc 614 is about 1.979 V, which gives about 1.68 g.
                        UpdateMaxMinDouble(ref AccelerometerX_G, AccelerometerVoltageToGs(adc * LOCK_BOARD_ADC_COUNTS_TO_VOLTS));
                        break;
                    case LockBoardHealthCodes.AccelerometerY:
                        UpdateMaxMinDouble(ref AccelerometerY_G, AccelerometerVoltageToGs(adc * LOCK_BOARD_ADC_COUNTS_TO_VOLTS));
                        break;
                    case LockBoardHealthCodes.Temperature:
                        // Both operands are integers, so this is integer division: adc 6400 gives
                        // 25, and 6655 also gives 25.
                        UpdateMaxMinDouble(ref TemperatureDegC, adc / 256);
                        break;
                    // Reserved and firmware version records are skipped, but they still count
                    // toward the log interval below.
                    case LockBoardHealthCodes.Reserved:
                        break;
                    case LockBoardHealthCodes.FirmwareVersion:
                        break;
                    default:
                        // Unrecognised codes are logged as warnings and still consume three bytes,
                        // so parsing continues with the next record.
                        Log.Write(Log.Type.Warning, $"Unknown health status from lock board code {code.ToString()} value {adc}");
                        break;
                }

                mUpdateCount++;
                if (mUpdateCount == UPDATES_TO_LOG_WRITE_COUNT)
                {
                    mUpdateCount = 0; // Reset so that we only log once per update count updates
                    Log.Write(LogInfo());
                }
            }
        }

        public bool ReportErrorStateHandler(ToolControlHardware.Communication.Commands.ReportErrorStateErrors error)
        {
            // Always returns false, so this handler claims no reported error state.
            return false;
        }

        private double AccelerometerVoltageToGs(double voltage)
        {
            double output = voltage - LOCK_BOARD_ACCEL_REF_VOLTAGE;
            output /= LOCK_BOARD_ACCEL_REF_DIVIDER;

            return output;
        }

        private void UpdateMaxMinDouble(ref MaxMinDouble item, double value)
        {
            // The field is passed by ref so that a channel seen for the first time gets its new
            // MaxMinDouble stored back into the field.
            if (item == null)
            {
                item = new MaxMinDouble(value);
                return;
            }

            item.UpdateForNew(value);
        }

        private string FormatLine(string name, MaxMinDouble item)
        {
            // This format is generally for a console, as opposed to a textbox
            if (item == null)
            {
                // A channel that was never reported stays null and is printed as Null instead of
                // statistics.
                return $"{name,column_1_size}\t{"Null",info_columns_size}";
            }

            // The name is right-aligned to 21 characters, followed by tab-separated 7-character
            // columns; Last, Max and Min show three decimals.
            return $"{name,column_1_size}\t{item.Last,info_columns_size:0.000}\t{item.Max,info_columns_size:0.000}\t{item.Min,info_columns_size:0.000}\t{item.Count,info_columns_size}";
        }

        private const int column_1_size = 21;
        private const int info_columns_size = 7;
        /// <summary>
        /// Builds a header and one line per channel in a fixed order; the asterisks in two names
        /// are part of the printed label.
        /// </summary>
        public string LogInfo()
        {
            var output = new StringBuilder();

            // Build header
            output.AppendLine($"{"LockBoardHealthInfo",column_1_size}\t{"Last",info_columns_size}\t{"Max",info_columns_size}\t{"Min",info_columns_size}\t{"Count",info_columns_size}");
            output.AppendLine(FormatLine("Voltage_Ethernet_2_1*", Voltage_Ethernet_2_1));
            output.AppendLine(FormatLine("Voltage_3_3", Voltage_3_3));
            output.AppendLine(FormatLine("Voltage_Camera_5", Voltage_Camera_5));
            output.AppendLine(FormatLine("Voltage_Lock_5_7", Voltage_Lock_5_7));
            output.AppendLine(FormatLine("PeakAmpsLockCurrent", PeakAmpsLockCurrent));
            output.AppendLine(FormatLine("AccelerometerX_G", AccelerometerX_G));
            output.AppendLine(FormatLine("AccelerometerY_G", AccelerometerY_G));
            output.AppendLine(FormatLine("TemperatureDegC*", TemperatureDegC));

            return output.ToString();
        }

    }
}
