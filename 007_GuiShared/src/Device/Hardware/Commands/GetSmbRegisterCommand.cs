/*
 * Reads a charger register over SMBus. The constructor builds a three-byte payload of circuit, bus
 * number and register command. ProcessResponse takes the response code from byte 1 and a 16-bit
 * little-endian value from bytes 2 and 3, and Finished reports the result with that value. The
 * value stays -1 and the result Timeout until a reply of at least four bytes arrives.
 */
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class GetSmbRegisterCommand : GetSmbRegister, IHardwareCommandProvider, IGenericCommandProvider<HardwareCommands>
    {
        private byte[] mPayload;
        private readonly System.Action<CommandResults, int, System.Action<CommandResults>> mDataCallback;
        public System.Action<CommandResults> ResultsCallback { get; set; }

        // ============================================================
        // ProcessResponse
        // ============================================================
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }

        private int mRegisterValue = -1;
        private CommandResults mResult = CommandResults.Timeout;

        public int TimeoutMillisecs { get; set; } = 2000;

        public GetSmbRegisterCommand( bool isLegacy, ChargeCircuit circuit, SmbTargetDevices device, int command,
            System.Action<CommandResults, int, System.Action<CommandResults>> callback)
        {
            
            mDataCallback = callback;

            // Non-legacy units receive the device and circuit numbers unchanged.
            int smbusNumber = (int)device;
            int cc = (int)circuit;

            // Legacy units offset the bus number by 2 for each charger; for example, a device
            // value of 1 on Charger03 gives 1 + 4 = 5. PandS forces circuit 3 and bus 7 whatever
            // the device is.
            if( isLegacy )
            {
                if( circuit == ChargeCircuit.Charger01 )
                {
                    smbusNumber = (int)device;
                }
                else if( circuit == ChargeCircuit.Charger02 )
                {
                    smbusNumber = (int)device + 2;
                }
                else if( circuit == ChargeCircuit.Charger03 )
                {
                    smbusNumber = (int)device + 4;
                }
                else if( circuit == ChargeCircuit.PandS )
                {
                    cc = 3;
                    smbusNumber = 7;
                }
            }

            // Each value is cast to a single byte, in the order circuit, bus, command.
            mPayload = new byte[] {(byte) cc, (byte) smbusNumber, (byte) command};
        }

        // ============================================================
        public HardwareCommands GetHardwareCommand()
        {
            return HardwareCommands.ReadChargerRegister;
        }

        public byte[] GetCommandPayload()
        {
            return mPayload;
        }

        /// <summary>
        /// Callbacks are not cleared here, so each call repeats the notification.
        /// </summary>
        public void Finished()
        {
            if( mDataCallback != null )
            {
                mDataCallback?.Invoke(mResult, mRegisterValue, ResultsCallback);
            }
            else
            {
                ResultsCallback?.Invoke(mResult);
            }
        }

        // ============================================================
        public bool ProcessResponse( byte[] responsePayload )
        {
            // Replies shorter than four bytes are an Error and leave the register value at -1.
            if( responsePayload.Length < 4 )
            {
                mResult = CommandResults.Error;
            }
            else
            {
                Response = (HardwareResponseCodes)responsePayload[ 1 ];

                if( Response == HardwareResponseCodes.Success )
                {
                    mResult = CommandResults.Success;
                    // Low byte first; for example, bytes 0x34 and 0x12 give 0x1234, which is 4660.
                    mRegisterValue = responsePayload[ 2 ] + ( responsePayload[ 3 ] << 8 );
                }
                else
                {
                    mResult = CommandResults.Error;
                }
            }

            // Always true; failures show only in mResult.
            return true;
        }
    }
}
