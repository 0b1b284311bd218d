using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IHardwareMessageHandler
    {
        /// <summary>
        /// Handles API device messages received from the device. This is used to do things like react to sensor changes.
        /// </summary>
        /// <param name="command">Command command to react to</param>
        /// <param name="payload">Message payload</param>
        /// <returns>true if handled, false if not meant for this handler</returns>
        bool HardwareMessageHandler(HardwareCommands command, byte[] payload);
        /// <summary>
        /// Handles error state device messages received from the device. This is used to do things like react to connection errors.
        /// </summary>
        /// <param name="error">Error value to react to</param>
        /// <returns>true if handled, false if not meant for this handler</returns>
        bool ReportErrorStateHandler(ReportErrorStateErrors error);
    }
}
