namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <summary>
    /// Facts shared by the items of a locker module.
    /// </summary>
    public static class FxLockerItem
    {
        /// <summary>
        /// The address a latch answers on until it is given its own.
        /// </summary>
        public const int UnassignedAddress = 127;
    }
}
