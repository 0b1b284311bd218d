using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

public class SetCameraIdCommand : AbstractCommandProvider
{
    /// <summary>
    /// Assigns a camera slot address to the camera with the given serial number.
    /// </summary>
    public SetCameraIdCommand(CameraHardwareSlots slotId, int serialNumber, System.Action<CommandResults> callback)
        : base(HardwareCommands.SetCameraID, callback, true, 2000)
    {
        //Byte order must be:
        // byte 1: 7-bit cam address, plus 127 for unassigned camera
        // bytes 2 - 5 : 4-byte serial number in Little Endian (Master byte first)

        var writeByte = slotId == CameraHardwareSlots.Unconfigured
            ? (byte)127
            : (byte)((int)slotId - 1);

        // The payload is five bytes: the address, then the serial number bytes in GetByte order 0
        // to 3.
        mPayload =
        [
            writeByte,
            serialNumber.GetByte(0),
            serialNumber.GetByte(1),
            serialNumber.GetByte(2),
            serialNumber.GetByte(3)
        ];
    }
}
