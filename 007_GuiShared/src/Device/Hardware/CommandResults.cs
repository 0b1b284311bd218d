namespace GuiShared.Device.Hardware
{
    /// <summary>
    /// Timeout and LockFailure are separate from Error so callers can react to each.
    /// </summary>
    public enum CommandResults { Success, Timeout, Error, FatalError, LockFailure }
}
