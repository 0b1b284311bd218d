using System.Collections.Generic;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

/// <summary>
/// Defines one pocket region on the camera while its drawer is in training. All values are 16-bit
/// little-endian: the region id, the top row, the left column, the height in rows and the width in
/// columns, then for each column the number of its strips followed by each strip's start row and
/// length.
/// </summary>
public class DefineCameraRoiCommand : AbstractCommandProvider
{
    public DefineCameraRoiCommand(int cameraRegionId, SilData silhouette, System.Action<CommandResults> callback)
        : base(HardwareCommands.DefineROI, callback, true, 2000)
    {
        var words = new List<int> { cameraRegionId, silhouette.Ulc.Y, silhouette.Ulc.X, silhouette.Height, silhouette.RunCodes.Count };
        foreach (var column in silhouette.RunCodes)
        {
            words.Add(column.Count);
            foreach (var strip in column)
            {
                words.Add(strip.Offset);
                words.Add(strip.Length);
            }
        }

        var payload = new List<byte>(words.Count * 2);
        foreach (var word in words)
        {
            payload.Add((byte)(word & 0xFF));
            payload.Add((byte)((word >> 8) & 0xFF));
        }
        mPayload = payload.ToArray();
    }
}
