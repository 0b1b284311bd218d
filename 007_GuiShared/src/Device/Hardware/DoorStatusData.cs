/*
 * Decodes door state from a two-byte status payload, or takes the values directly, and formats
 * them for logging.
 */
namespace GuiShared.Device.Hardware
{
    public class DoorStatusData
    {
        public bool UnlockingInProcess { get; }
        public bool IsLocked { get; }
        public bool IsClosed { get; }

        public DoorStatusData(byte[] payload)
        {
            // Bit 7 of byte 0 set means unlocking; a clear bit 0 means locked (byte 0) or closed
            // (byte 1). For example, {0x81, 0x00} gives unlocking, not locked, closed.
            UnlockingInProcess = (payload[0] & 0x80) != 0;
            IsLocked           = (payload[0] & 0x01) == 0;
            IsClosed           = (payload[1] & 0x01) == 0;
        }

        public DoorStatusData(bool unlockingInProcess, bool isLocked, bool isClosed)
        {
            UnlockingInProcess = unlockingInProcess;
            IsLocked = isLocked;
            IsClosed = isClosed;
        }

        public string LogInfo()
        {
            return $"{nameof(DoorStatusData)}: {nameof(IsLocked)}: {IsLocked} {nameof(IsClosed)}: {IsClosed} {nameof(UnlockingInProcess)}: {UnlockingInProcess}";
        }
    }
}
