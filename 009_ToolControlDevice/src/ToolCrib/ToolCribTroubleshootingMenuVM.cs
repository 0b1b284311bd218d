/*
 * Builds the tool-crib troubleshooting menu with a single camera diagnostics entry that requires
 * the diagnostics operator permission; no finished callback is passed to the base menu.
 */
using Common;
using Database;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Locations;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.ViewModels;
using IdName = ToolControlSystem.DisplayClasses.NameId;

namespace ToolControlDevice.ToolCrib
{
	public class ToolCribTroubleshootingMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
	{
		public ToolCribTroubleshootingMenuVM(IDeviceInfo deviceInfo) : base(deviceInfo, GUIStrings.Troubleshooting, null)
		{
			// The label joins two localized strings with a space, and the diagnostics view model
			// gets null for both remaining arguments.
			mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Camera + " " + GUIStrings.Diagnostics, Permissions.OperatorModeMenu_Diagnostics, deviceInfo,
				() => new WebCameraDiagnosticsVM(deviceInfo, null, null).Launch(), ConditionLocations.StartDiagnostic_CameraButton));
		}

		}
}
