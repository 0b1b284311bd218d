// Stand-in for Pololu.UsbWrapper (called members only).
namespace Pololu.UsbWrapper
{
    public class DeviceListItem
    {
        public DeviceListItem(string text, string serialNumber)
        {
            this.text = text;
            SerialNumber = serialNumber;
        }

        public string text { get; }
        public string SerialNumber { get; }
    }
}
