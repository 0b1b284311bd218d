using System;
using System.IO;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.PC_Communication;

namespace ToolControlHardware.LockBoardPi.Mediator
{
    /// <summary>
    /// Handles the PC's SelfUpdate: once the PC has copied the new program to the board's temp
    /// share it sends the confirm byte, and the copied file is installed over the running program,
    /// which then restarts. The PC takes the restarted program's reconnection as success, so a
    /// successful update sends no reply; a refused or failed one answers its code.
    /// </summary>
    public class SelfUpdateHandler : ICommandHandler
    {
        private const byte SELF_UPDATE_CONFIRM_BYTE = 0xA2;
        private const string LOG_PREFIX = "UPD";

        private readonly string mUpdateFilePath;
        private readonly string mProgramPath;
        private readonly Action mRestart;
        private byte? mConfirmByte;

        public bool BootModeSupport => true;

        public SelfUpdateHandler(string updateFilePath, string programPath, Action restart)
        {
            mUpdateFilePath = updateFilePath;
            mProgramPath = programPath;
            mRestart = restart;
        }

        public string LogData()
        {
            return $"{nameof(mConfirmByte)}={mConfirmByte:X2}; {nameof(mUpdateFilePath)}={mUpdateFilePath}";
        }

        public void ProcessData(byte[] data)
        {
            mConfirmByte = data.Length > 0 ? data[0] : (byte?)null;
        }

        public void Respond(Action<HardwareCommands, byte[], string> sendMessage)
        {
            HardwareResponseCodes responseCode;
            if (mConfirmByte != SELF_UPDATE_CONFIRM_BYTE)
            {
                responseCode = HardwareResponseCodes.BadData;
            }
            else
            {
                try
                {
                    // Copied beside the program first and then moved over it, so the running
                    // program's file is replaced whole, never left half written.
                    var newProgramPath = mProgramPath + ".new";
                    File.Copy(mUpdateFilePath, newProgramPath, true);
                    File.Delete(mProgramPath);
                    File.Move(newProgramPath, mProgramPath);

                    DisplayLogHelper.Add(LOG_PREFIX, $"{mUpdateFilePath} installed over {mProgramPath}, restarting", "-");
                    mRestart();
                    return;
                }
                catch (Exception ex)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, $"update from {mUpdateFilePath} failed: {ex.Message}", "-");
                    responseCode = HardwareResponseCodes.Fail;
                }
            }

            new ResponseHandler(responseCode).Respond(sendMessage);
        }
    }
}
