using GuiShared;
using GuiShared.ServiceInterface;

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// A bgw to join to a new service and process the data retrieved
    /// </summary>
    public class LockerHubJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        /// <summary>
        /// Adds nothing to the base handler; the base defaults apply for both restore and error
        /// handling.
        /// </summary>
        public LockerHubJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired) :
            base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
    }
}
