using System;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Interfaces
{
    /// <summary>
    /// Base interface for a class that executes commands to UFC/RTM headers. The class provides helper methods
    /// that return the right protocol for the command (GetHardwareCommand(), GetCommandPayload(), and
    /// ProcessResponse()).
    /// 
    /// The hardware command executer class then uses this provider class to help execute the command.
    /// </summary>
    /// <typeparam name="TCmd"></typeparam>
    public interface IGenericCommandProvider<TCmd>
    {
        TCmd GetHardwareCommand();
        byte[] GetCommandPayload();
        bool ProcessResponse(byte[] responsePayload);
        /// <summary>
        /// Called once the exchange completes, whatever its result.
        /// </summary>
        void Finished();

        Action<CommandResults> ResultsCallback { get; set; }

        string DeviceID { get; set; }

        /// <summary>
        /// How long the executer waits for a response before timing out.
        /// </summary>
        int TimeoutMillisecs { get; }
    }

    /// <summary>
    /// API Facility device command provider class. Should return one of the HardwareCommands. This is responsible for the
    /// other pieces of the command exchange, like the payload and the expected response.
    /// </summary>
    public interface IHardwareCommandProvider : IGenericCommandProvider<HardwareCommands>
    {
        /// <summary>
        /// The device response code for the exchange, read after ProcessResponse.
        /// </summary>
        HardwareResponseCodes Response { get; }
    }
}
