/*
 * Wraps one battery device as an IBattery: UpdateHealth polls a fixed set of registers into a
 * GenericHealth store, and the charge and status properties read from that store rather than from
 * the device. Every device read first invokes the requestCommunication callback given at
 * construction, so the caller can act before each transfer. SendToPC packs the stored values,
 * prefixed with the peripheral id, into a BatteryControlStatusResponse message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlHardware.Batteries;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class ATC_Batt_Manager : IBattery
    {
        public PeripheralIds Peripheral { get; }

        public GenericHealth<PeripheralHealthCodes> Health { get; }

        private readonly ATC_Batt_2_04850A mDevice;

        private readonly Action mRequestCommunication;

        public ATC_Batt_Manager(ATC_Batt_2_04850A device, Action requestCommunication, PeripheralIds peripheral)
        {
            mDevice = device;
            mRequestCommunication = requestCommunication;
            Peripheral = peripheral;
            Health = new GenericHealth<PeripheralHealthCodes>();
        }

        /// <summary>
        /// Seven plain word reads are followed by two extended reads, and each one overwrites the
        /// previous value for its code; if a read throws, the codes before it are already updated
        /// and the later ones keep their old values.
        /// </summary>
        public void UpdateHealth()
        {
            Health.Add(PeripheralHealthCodes.BatteryVoltage, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.Voltage));
            Health.Add(PeripheralHealthCodes.BatteryCurrent, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.Current));
            Health.Add(PeripheralHealthCodes.Temperature, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.Temperature));
            Health.Add(PeripheralHealthCodes.ChargeLevel, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.ChargeLevel));
            Health.Add(PeripheralHealthCodes.ChargeCapacity, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.ChargeCapacity));
            Health.Add(PeripheralHealthCodes.ManufactureDate, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.ManufactureDate));
            Health.Add(PeripheralHealthCodes.SerialNumber, ReadWord(Batteries.ATC_Batt_2_04850A.Commands.SerialNumber));

            Health.Add(PeripheralHealthCodes.SafetyStatus, ReadExtendedWord(Batteries.ATC_Batt_2_04850A.Commands.SafetyStatus));
            Health.Add(PeripheralHealthCodes.ChargingStatus, ReadExtendedWord(Batteries.ATC_Batt_2_04850A.Commands.ChargingStatus));                                   
        }

        public int? ChargingStatus => Health.GetValue(PeripheralHealthCodes.ChargingStatus);
        public int? SafetyStatus => Health.GetValue(PeripheralHealthCodes.SafetyStatus);
        /// <summary>
        /// Before the first UpdateHealth the level is 0 and the capacity 10000, so ChargePercentage
        /// is 0. Example: a level of 4500 and a capacity of 9000 give Math.Round(50.0) = 50.
        /// </summary>
        public int ChargeLevel => Health.GetValue(PeripheralHealthCodes.ChargeLevel) ?? 0;
        public int ChargeCapacity => Health.GetValue(PeripheralHealthCodes.ChargeCapacity) ?? 10000;
        public int ChargePercentage => (int)Math.Round(100 * (double)ChargeLevel / ChargeCapacity);

        /// <summary>
        /// Public read by raw register byte, also preceded by the communication request.
        /// </summary>
        public int ReadWord(byte command)
        {
            mRequestCommunication();
            return mDevice.ReadWord(command);
        }

        private int ReadWord(Batteries.ATC_Batt_2_04850A.Commands command)
        {
            mRequestCommunication();
            return mDevice.ReadWord(command);
        }

        private int ReadExtendedWord(Batteries.ATC_Batt_2_04850A.Commands command)
        {
            mRequestCommunication();
            return mDevice.ReadExtendedWord(command);
        }

        public void SendToPC(Action<HardwareCommands, byte[]> commandSend)
        {
            commandSend?.Invoke(HardwareCommands.BatteryControlStatusResponse, GetHealthData());
        }

        private byte[] GetHealthData()
        {
            // Payload layout: the peripheral id byte, then three bytes per stored health entry as
            // produced by GenericHealth.GetData.
            var data = new List<byte>() { (byte)Peripheral };
            data.AddRange(Health.GetData());
            return data.ToArray();
        }
    }
}
