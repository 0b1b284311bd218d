/*
 * Creates the socket link to one camera, choosing a fixed port from its slot, and starts accepting
 * that camera's connection when asked.
 */
using System;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class HardwareInterface : HardwareSocketInterface, IHardwareInterface
    {
        /// <summary>
        /// Passed to each camera's socket: 64 × 1024 = 65536 bytes.
        /// </summary>
        private const int CAMERA_SOCKET_RECEIVE_BUFFER_SIZE = 64 * 1024; // size determined via testing---error setting returned when set too high

        public CameraHardwareSlots CameraSlot { get; }

        public HardwareInterface(CameraHardwareSlots slot)
        {
            CameraSlot = slot;
            const string ipAddress = "172.17.2.2";

            int port;
            // Each slot maps to its own port, from 50000 for Master up to 50005 for Caboose, with
            // 50127 for Unconfigured. Any other value throws, and no socket is created.
            switch (slot)
            {
                case CameraHardwareSlots.Master:
                    port = 50000;
                    break;
                case CameraHardwareSlots.Camera2:
                    port = 50001;
                    break;
                case CameraHardwareSlots.Camera3:
                    port = 50002;
                    break;
                case CameraHardwareSlots.Camera4:
                    port = 50003;
                    break;
                case CameraHardwareSlots.Camera5:
                    port = 50004;
                    break;
                case CameraHardwareSlots.Caboose:
                    port = 50005;
                    break;
                case CameraHardwareSlots.Unconfigured:
                    port = 50127;
                    break;
                default:
                    throw new NotSupportedException("Camera slot " + slot + " not supported");
            }

            AtSocketCreated(new HardwareSocket(slot.ToString(), ipAddress, port, CAMERA_SOCKET_RECEIVE_BUFFER_SIZE, true));
        }

        public override void StartConnecting()
        {
            // Does nothing while a connection exists, so repeated calls do not restart connecting.
            if (!Connected)
            {
                Common.Log.Write("Accepting connection from camera " + CameraSlot);
                mHardwareSocket.StartConnecting();
            }
        }
    }
}
