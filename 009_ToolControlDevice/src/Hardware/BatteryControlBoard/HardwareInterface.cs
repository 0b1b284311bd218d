using System.Threading;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    /// <summary>
    /// Socket connection to the battery control board in the crate, beside the lock board.
    /// </summary>
    public class HardwareInterface : HardwareSocketInterface, IHardwareInterface
    {
        public const string IP_ADDRESS = "172.17.2.1";
        public const int PORT = 50001;

        public HardwareInterface()
        {
            const int RECEIVE_BUFFER_SIZE = 64 * 1024;
            AtSocketCreated(new HardwareSocket("Battery control board", IP_ADDRESS, PORT, RECEIVE_BUFFER_SIZE, false));
        }

        /// <summary>
        /// Does nothing when already connected; otherwise it connects on a background task after
        /// giving the crate time to boot.
        /// </summary>
        public override void StartConnecting()
        {
            if (!Connected)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(4000);
                    Log.Write("Connecting to battery control board");
                    mHardwareSocket.StartConnecting();
                });
            }
        }
    }
}
