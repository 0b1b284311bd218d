/*
 * Publishes door status updates as an event and starts door unlock or status requests that report
 * CommandResults through callbacks.
 */
using System;

namespace GuiShared.Device.Hardware.DoorStatus
{
    public interface IDoorStatusProvider
    {
        event Action<DoorStatusData> DoorStatusUpdated;

        void UnlockDoor(Action<CommandResults> callback);

        void DoorStatusRequest(Action<CommandResults> callback);
    }
}
