/*
 * Carries a hot-link navigation target of the EmployeeSignature type, adding a device id to the id
 * and item name passed to the base.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
    public class EmployeeSignatureHotLinkNavigationInfo : HotLinkNavigationInfo
    {
        public EmployeeSignatureHotLinkNavigationInfo(int id, string itemName, int deviceId) : base(id, HotLinkTargetTypes.EmployeeSignature, itemName)
        {
            DeviceId = deviceId;
        }

        public int DeviceId { get; }
    }
}
