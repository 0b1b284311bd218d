/*
 * Builds the control-board diagnostics menu, titled from three localized strings, and adds the
 * shared network-info button for the given device as its one extra option.
 */
using GuiShared.ViewModels;
using ToolControlDevice.ITNetworking;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics {
	public class CbiConnectTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo> {
		public CbiConnectTroubleshootingMenuVM(IDeviceInfo deviceInfo) : base(deviceInfo, GUIStrings.ControlBoard + " " + GUIStrings.Diagnostics + " " + GUIStrings.Menu) {
			mMenuOptionsCollection.Add(ITControlsMenuVM.GetNetworkInfoMenuButton(deviceInfo));
		}
	}
}
