using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    /// <summary>
    /// All the data relevant to configuring a new factory reset toolbox.
    /// </summary>
    public class ConfigurationSelectionData
    {
        /// <summary>
        /// How many cameras (4 or 6).
        /// </summary>
        public CameraBoard.CameraSystemConfigurations CameraConfig { get; }

        /// <summary>
        /// How many drawers will be configured
        /// </summary>
        public int NumDrawers { get; }

        /// <summary>
        /// Each element i represents the position of the INIT SWITCH/READ HEAD for the i'th drawer. The unit here is in slots.
        /// </summary>
        public byte[] DrawerPositionsOneIndexed { get; }

        /// <summary>
        /// The number of cameras needed for this configuration
        /// </summary>
        public int NumCameras { get; }

        /// <param name="drawerSlotHeights">The height of each drawer in # of slots. Sum of this list must be valid for the area selected</param>
        public ConfigurationSelectionData(CameraBoard.CameraSystemConfigurations cameraConfig, IEnumerable<int> drawerSlotHeights)
        {
            CameraConfig = cameraConfig;
            // Only the two known camera systems are accepted. Any other value throws before
            // positions are computed.
            switch (CameraConfig)
            {
                case CameraBoard.CameraSystemConfigurations.FourCameraSystem:
                    NumCameras = 4;
                    break;
                case CameraBoard.CameraSystemConfigurations.SixCameraSystem:
                    NumCameras = 6;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Now convert the numbers of drawers and #s of slots into the drawer start slotPositions
            int currentPositionOneIndex = 0;
            // An empty height list yields zero drawers and an empty array.
            NumDrawers = drawerSlotHeights.Count();
            DrawerPositionsOneIndexed = new byte[NumDrawers];
            int i = 0;
            foreach (var slotHeight in drawerSlotHeights)
            {
                currentPositionOneIndex += slotHeight;
                // Cast to byte, so a running total above 255 wraps around.
                DrawerPositionsOneIndexed[i++] = (byte)currentPositionOneIndex;
            }
        }

        public string LogInfo()
        {
            return $"{nameof(NumCameras)}: {NumCameras}, {nameof(NumDrawers)}: {NumDrawers}, {nameof(DrawerPositionsOneIndexed)}: {string.Join(",", DrawerPositionsOneIndexed)}";
        }
    }
}
