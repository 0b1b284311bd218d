/*
 * Lets a device state change be retried, or cancelled with or without continuing on error.
 */
namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IDeviceStateChangeRetry
    {
        void Retry();
        void Cancel(bool continueWithError);
    }
}
