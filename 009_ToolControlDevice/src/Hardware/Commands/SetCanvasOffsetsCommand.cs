/*
 * Packs canvas offsets for 14 drawer positions with 6 cameras each into a 168-byte payload, two
 * bytes per offset, drawer by drawer and camera by camera within each drawer. Wrong list sizes
 * throw ArgumentException before anything is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCanvasOffsetsCommand : AbstractCommandProvider
    {
        public SetCanvasOffsetsCommand(List<int[]> offsets, Action<CommandResults> callback = null) :
            base(HardwareCommands.SetCanvasOffsets, callback, true, 8000)
        {
            if (offsets.Count != 14)
            {
                throw new ArgumentException("Incorrect number of drawer positions");
            }

            if (offsets.Any(off => off.Length != 6))
            {
                throw new ArgumentException("Incorrect number of cameras");
            }

            mPayload = new byte[14 * 6 * sizeof(ushort)];

            int index = 0;
            foreach (int[] drawerOffsets in offsets)
            {
                foreach (int cameraOffset in drawerOffsets)
                {
                    // Each offset is shifted by 48 before encoding; -10 is sent as 38 and 0 as 48.
                    int i = cameraOffset + 48;

                    mPayload[index++] = i.GetByte(0);
                    mPayload[index++] = i.GetByte(1);
                }
            }
        }
    }
}
