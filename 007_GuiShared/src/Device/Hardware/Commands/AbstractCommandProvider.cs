using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    //============================================================
    //    AbstractCommandProvider
    //============================================================
    /// <summary>
    /// A command with a fixed payload whose reply carries the response code in byte 1. Failures are
    /// always logged, successes only when logSuccessResponse is set.
    /// </summary>
    public abstract class AbstractCommandProvider : IHardwareCommandProvider
    {
        protected readonly HardwareCommands mCommand;
        protected byte[] mPayload = new byte[0];
        private readonly bool mLogSuccessResponse;
        private CommandResults mResult = CommandResults.Timeout;

        // ============================================================
        protected AbstractCommandProvider( HardwareCommands command, Action<CommandResults> callback, bool logSuccessResponse = false, int timeoutMillisecs = 2000 )
        {
            mCommand = command;
            ResultsCallback = callback;
            mLogSuccessResponse = logSuccessResponse;
            TimeoutMillisecs = timeoutMillisecs;
        }

        public Action<CommandResults> ResultsCallback { get; set; }
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; }

        // ============================================================
        public HardwareCommands GetHardwareCommand() => mCommand;

        // ============================================================
        public byte[] GetCommandPayload() => mPayload;

        // ============================================================
        public virtual bool ProcessResponse( byte[] responsePayload )
        {
            if( responsePayload == null || responsePayload.Length < 2 )
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[ 1 ];
                mResult = ConvertHardwareResponseToResult( Response );
            }

            if( mResult != CommandResults.Success || mLogSuccessResponse )
            {
                Log.Write( $"{GetCommandDetailLogString()}: {mResult} {Response} (payload {responsePayload?.ToHexString()})" );
            }

            return true;
        }

        // ============================================================
        protected virtual CommandResults ConvertHardwareResponseToResult( HardwareResponseCodes hwResponse )
        {
            return hwResponse == HardwareResponseCodes.Success ? CommandResults.Success : CommandResults.Error;
        }

        // ============================================================
        protected virtual string GetCommandDetailLogString()
        {
            return $"{mCommand} {DeviceID}";
        }

        // ============================================================
        /// <summary>
        /// Reports the result once; without a reply it stays Timeout.
        /// </summary>
        public void Finished()
        {
            var callback = ResultsCallback;
            ResultsCallback = null;
            callback?.Invoke( mResult );
        }
    }
}
