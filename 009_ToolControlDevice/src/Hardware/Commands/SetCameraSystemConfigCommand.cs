using System;
using System.Linq;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

public class SetCameraSystemConfigCommand : AbstractCommandProvider
{
    /// <summary>
    /// Validates the limits before building the payload, so no out-of-range value is ever sent.
    /// </summary>
    public SetCameraSystemConfigCommand(int numCameras, int numDrawers, byte[] drawerPositionsOneIndexed,
        System.Action<CommandResults> callback)
        : base((HardwareCommands)21, callback, true, 2000)
    {
        //make sure number of cameras and drawers are not too large
        if (numCameras > 6)
            throw new ArgumentException(
                $"{nameof(numCameras)} value of {numCameras} exceeds the maximum value of {6}");
        if (numDrawers > 14)
            throw new ArgumentException(
                $"{nameof(numDrawers)} value of {numDrawers} exceeds the maximum value of {14}");
        if (numDrawers < 0)
            throw new ArgumentException(
                $"{nameof(numDrawers)} value of {numDrawers} is less than minumum value of 0");
        if (drawerPositionsOneIndexed.Length != numDrawers)
            throw new ArgumentException(
                $"{nameof(drawerPositionsOneIndexed)} array length must match value of {nameof(numDrawers)}");
        // Drawer positions are one-indexed here, from 1 to 14. They are converted to zero-indexed
        // values when written.
        if (drawerPositionsOneIndexed.Any(dp => dp < 1 || dp > 14))
            throw new ArgumentException(
                $"Invalid drawer position value is outside valid range");

        //Byte order must be:
        // byte 1: the value N for the number of cameras
        // byte 5: the value M for the number of drawers

        //next M bytes: the below-out locations for drawers positions, zero-indexed, ordered from bottom to top

        //there are 14 possible drawer positions
        //there are 6 possible camera positions
        //these must be zero-indexed in the payload

        mPayload = new byte[8 + drawerPositionsOneIndexed.Length];

        // The number of cameras is at byte 0 and the number of drawers at byte 4, with bytes 1–3
        // and 5–7 left zero. For example, 3 cameras and drawers [2,5] give [3,0,0,0,2,0,0,0,1,4].
        var index = 0;
        mPayload[index] = (byte)numCameras;
        index += 4;

        mPayload[index] = (byte)numDrawers;
        index += 4;

        // Positions are written in the order given, each minus one.
        for (var i = 0; i < drawerPositionsOneIndexed.Length; i++) mPayload[index++] = (byte)(drawerPositionsOneIndexed[i] - 1);
    }
}
