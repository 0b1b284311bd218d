/*
 * Adds the portal control board to the shared serial-port search. For each candidate port it
 * builds a ControlBoard over a HardwareInterface and tests the port by asking for the switch
 * states. Once initialization succeeds, the same board is given to the HAL as its door control,
 * number pad input and switch reader.
 */
using Common;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.Portal;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public class Initializer : AbstractComPortDeviceInitializer
    {
        private readonly IPortalHAL mHal;

        protected override ConditionLocations StartLocation => ConditionLocations.StartInitControlBoard;
        protected override ConditionLocations TestResponseLocation => ConditionLocations.StartInitControlBoard;

        public Initializer(IPortalHAL hal)
        {
            mHal = hal;
        }

        protected override AbstractHardwareCommandExecutor ConstructHardware(string portName)
        {
            return new ControlBoard(new HardwareInterface(portName));
        }

        protected override void SendHardwareTestCommand(PortSearchInfo boardInfo, 
            System.Action<ConditionCodes, PortSearchInfo> callback)
        {
            ControlBoard board = boardInfo.Board as ControlBoard;
            // If the board is not a ControlBoard, nothing is sent and callback is never called.
            // Otherwise the command's condition is reported together with the same boardInfo.
            board?.SendCommandToDevice(new GetSwitchStatesCommand(ci => callback.Invoke(ci.Condition, boardInfo)));
        }

        protected override void OnInitSuccess()
        {
            ControlBoard controlBoard = mControlBoard as ControlBoard; //Explicit type check, may be null

            mHal.DoorControlInterface = controlBoard;
            mHal.NumPadInputInterface = controlBoard;
            mHal.SwitchReadInterface = controlBoard;
        }
    }
}
