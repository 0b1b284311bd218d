/*
 * Handles a camera power command: ProcessData decodes a mode byte and a camera number from the
 * payload, Execute applies sleep, on or off through the camera manager, and Respond runs Execute
 * and sends back its result code. ProcessData must run before Execute, because Execute acts on the
 * fields it stores.
 */
using System;

using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.CameraSystem
{
    public class SetCameraPowerStateHandler : ICommandHandler
    {
        public bool BootModeSupport => false;

        private readonly CameraManager mManager;

        private SetCameraPowerStateDataFields.SetCameraPowerStateMode mMode;
        private int mCamNum;

        public SetCameraPowerStateHandler(CameraManager manager)
        {
            mManager = manager;
        }

        public void ProcessData(byte[] data)
        {
            // Byte 0 is cast to the mode with no range check, so an undefined value reaches
            // Execute's default branch and yields BadData.
            mMode = (SetCameraPowerStateDataFields.SetCameraPowerStateMode)data[0];
            mCamNum = data[1];
        }

        public string LogData()
        {
            var result = mCamNum == 255 ?
                $"{nameof(mMode)}={mMode}; {nameof(mCamNum)}={"APPLY_TO_ALL_CAMERAS"};" :
                $"{nameof(mMode)}={mMode}; {nameof(mCamNum)}={mCamNum};";
            return result;
        }

        public HardwareResponseCodes Execute()
        {
            HardwareResponseCodes result = HardwareResponseCodes.Success;

            // Sleep ignores the camera number and reports Success.
            switch (mMode)
            {
                case SetCameraPowerStateDataFields.SetCameraPowerStateMode.Sleep:
                    mManager.Sleep();
                    break;
                case SetCameraPowerStateDataFields.SetCameraPowerStateMode.On:
                    result = SetCamera(true, mCamNum);
                    break;
                case SetCameraPowerStateDataFields.SetCameraPowerStateMode.Off:
                    result = SetCamera(false, mCamNum);
                    break;
                default:
                    result = HardwareResponseCodes.BadData;
                    break;
            }
            return result;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            // Execute runs here, so sending the response is what performs the hardware action; no
            // payload goes with the code.
            var response = new ResponseHandler(Execute(), null);
            response.Respond(sendMessage);
        }

        private HardwareResponseCodes SetCamera(bool isOn, int camNum)
        {
            HardwareResponseCodes result = HardwareResponseCodes.Success;
            // Camera 255 applies to every camera and reports Success; any other number gives
            // BadData when the manager's SetCamera returns false.
            if (camNum == 255)
            {
                mManager.SetAllCameras(isOn);
            }
            else if (!mManager.SetCamera(isOn, camNum))
            {
                result = HardwareResponseCodes.BadData;
            }
            return result;
        }
    }
}
