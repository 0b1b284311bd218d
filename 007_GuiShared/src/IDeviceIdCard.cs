/*
 * An ID card that can switch to a device given its numeric ID.
 */
using ToolControlSystem.Interfaces;

namespace GuiShared
{
    public interface IDeviceIdCard : IAbstractIdCard
    {
        void ChangeSelectionId(int deviceId);
    }
}
