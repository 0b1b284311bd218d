/*
 * Wraps the lock board socket, and starts connecting on a background task after a fixed delay.
 */
using ToolControlHardware.Communication.Sockets;
using Common;
using System.Threading;
using GuiShared.Device.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.LockBoard
{
    public class HardwareInterface : HardwareSocketInterface, IHardwareInterface
    {
        public HardwareInterface()
        {
            const int PLC_RECEIVE_BUFFER_SIZE = 64 * 1024;
            // Creates the socket with a 64 KiB receive buffer and passes it to the base class.
            AtSocketCreated(new HardwareSocket("Lock board", "172.17.2.1", 50000, PLC_RECEIVE_BUFFER_SIZE, false));
        }

        public override void StartConnecting()
        {
            // Does nothing when already connected; otherwise the delay and the connect run on a
            // background task, so the caller returns at once and exceptions there are logged.
            if (!Connected)
            {
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    Thread.Sleep(4000); // Give the crate time to boot before connecting
                    Log.Write("Connecting to lock board");
                    mHardwareSocket.StartConnecting();
                });
            }
        }

    }

}
