// Stand-in for Pololu.SimpleMotorControllerG2.Smc (called members only). No USB controller is
// connected here: the device list is empty.
using System;
using System.Collections.Generic;
using Pololu.UsbWrapper;

namespace Pololu.SimpleMotorControllerG2
{
    public class Smc : IDisposable
    {
        public Smc(DeviceListItem deviceListItem)
        {
            throw new InvalidOperationException($"Simple Motor Controller {deviceListItem?.SerialNumber} is not connected");
        }

        public static List<DeviceListItem> getConnectedDevices()
        {
            return new List<DeviceListItem>();
        }

        public void resume() { }

        public void setSpeed(short speed) { }

        public void Dispose() { }
    }
}
