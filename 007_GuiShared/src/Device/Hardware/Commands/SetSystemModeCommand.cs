/*
 * Builds the SetSystemMode command with the mode's numeric value as its only byte and a 10000 ms
 * timeout. It keeps the requested mode so that log lines can name it, and it overrides how
 * hardware response codes map to command results.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    //============================================================
    //    SetSystemModeCommand
    //============================================================
    /// <summary>   Command to change the system mode. </summary>
    public class SetSystemModeCommand : AbstractCommandProvider
    {
        /// <summary>   Constructor. </summary>
        /// <param name="newMode">  The modes. </param>
        /// <param name="callback">  The callback. </param>
        public SetSystemModeCommand( SystemModes newMode, Action<CommandResults> callback )
          : base( ToolControlHardware.Communication.Commands.HardwareCommands.SetSystemMode, callback, true, 10000)
        {
          CommandedMode = newMode;
          mPayload = new[] { (byte)newMode };
        }

        public SystemModes CommandedMode { get; }

        /// <summary>
        /// Adds the commanded mode to the log line between the command and the device ID.
        /// </summary>
        protected override string GetCommandDetailLogString()
        {
          return $"{mCommand} ({CommandedMode}) {DeviceID}";
        }
        /// <summary>
        /// Fail and SetupError become FatalError and LockFailure stays LockFailure; every other
        /// code uses the base mapping.
        /// </summary>
        protected override CommandResults ConvertHardwareResponseToResult(HardwareResponseCodes hwResponse)
        {
          if ( hwResponse == HardwareResponseCodes.Fail
            || hwResponse == HardwareResponseCodes.SetupError
          )
            return CommandResults.FatalError;
          if( hwResponse == HardwareResponseCodes.LockFailure)
            return CommandResults.LockFailure;
          return base.ConvertHardwareResponseToResult(hwResponse);
        }

    }
}
