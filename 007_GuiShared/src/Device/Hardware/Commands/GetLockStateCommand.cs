/*
 * Requests the lock status and parses the reply itself: ProcessResponse reads the response code at
 * byte 1 and the lock flag at byte 2, and Finished then reports the result. If a data callback was
 * given, Finished passes it the result, the lock flag and the current ResultsCallback, leaving
 * that callback for it to run; otherwise ResultsCallback gets the result alone. If no reply is
 * processed, the result stays Timeout.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class GetLockStateCommand : IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        private Action<CommandResults, bool, Action<CommandResults>> mDataCallback;
        private bool mIsLocked;
        public Action<CommandResults> ResultsCallback { get; set; }

       // ============================================================
       // ProcessResponse
       // ============================================================
       public HardwareResponseCodes Response { get; private set; }
       public string DeviceID { get; set; }

       /// <summary>
       /// Stays Timeout unless ProcessResponse runs.
       /// </summary>
       private CommandResults mResult = CommandResults.Timeout;

        public int TimeoutMillisecs { get; set; } = 2000;

        // ============================================================
        public GetLockStateCommand(Action<CommandResults, bool, Action<CommandResults>> callback  )
        {
            mDataCallback = callback;
        }

        // ============================================================
        public HardwareCommands GetHardwareCommand() => HardwareCommands.RequestLockStatus;

        // ============================================================
        public byte[] GetCommandPayload()
        {
            return new byte[0];
        }

        // ============================================================
        public bool ProcessResponse( byte[] responsePayload )
        {
            // Replies shorter than three bytes are an Error without reading the code, so Response
            // keeps its earlier value.
            if( responsePayload.Length < 3 ) 
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[ 1 ];

                if( Response == HardwareResponseCodes.Success )
                {
                    mResult = CommandResults.Success;
                    // Zero means locked and any other value unlocked; for example, a reply of {x,
                    // Success, 0} reports locked.
                    mIsLocked = ( responsePayload[ 2 ] == 0);
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            if( mResult != CommandResults.Success )
            {
                LogResult( responsePayload );
            }

            // Returns true even for errors; the outcome travels in mResult.
            return true;
        }

        //============================================================================================
        private void LogResult( byte[] responsePayload )
        {
            Log.Write( $"{HardwareCommands.RequestLockStatus}: {mResult} {mIsLocked} (payload {responsePayload.ToHexString()})" );
        }

        // ============================================================
        public void Finished()
        {
            if( mDataCallback != null )
            {
                mDataCallback?.Invoke(mResult, mIsLocked, ResultsCallback);
                // Both callbacks are cleared, so a second Finished call notifies nobody.
                mDataCallback = null;
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }

            ResultsCallback = null;
        }
    }
}
