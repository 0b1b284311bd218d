using System;
using global::ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class SerialNumberValidatorTests
    {
        [Fact]
        public void SerialNumberDecodesToItsDeviceInfo()
        {
            // Z, model A7 (locker hub), January (A) 2020 (P), unit 001.
            DeviceInfo info = SerialNumberValidator.GetDeviceInfoFromSerialNumber("ZA7AP001");

            Assert.Equal(LocationTypes.LockerHub, info.Type);
            Assert.Equal(DeviceInfo.HardwareVersionTypes.Dralanix, info.HardwareVersion);
            Assert.False(info.IsEmulator);
        }

        [Fact]
        public void UnknownModelPrefixIsRefused()
        {
            Assert.False(SerialNumberValidator.IsValidSerialNumber("ZC1AP001"));
            Assert.Throws<ArgumentException>(() => SerialNumberValidator.GetDeviceInfoFromSerialNumber("ZC1AP001"));
        }

        [Fact]
        public void June2015UpsOrderUnitsDecodeToTheToolboxModel()
        {
            // Model 43 units 2 to 12 made in June 2015 (FJ) are 36" toolboxes (model 41); unit 1 stays a cabinet.
            Assert.Equal(4, SerialNumberValidator.GetDeviceInfoFromSerialNumber("Z43FJ005").NumCameras);
            Assert.Equal(LocationTypes.RfidCabinet, SerialNumberValidator.GetDeviceInfoFromSerialNumber("Z43FJ001").Type);
        }
    }
}
