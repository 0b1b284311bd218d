/*
 * Carries a logout's final condition code together with its drawer image set, which is null when
 * the logout finished before any images arrived.
 */
using System.Collections.Generic;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolboxLogoutData
    {
        public ConditionCodes Result { get; }

        public IEnumerable<DrawerImageData> ImageSet { get; }

        public ToolboxLogoutData(ConditionCodes result, IEnumerable<DrawerImageData> imageSet)
        {
            Result = result;
            ImageSet = imageSet;
        }
    }
}
