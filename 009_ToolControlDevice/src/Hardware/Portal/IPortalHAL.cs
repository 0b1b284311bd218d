/*
 * Portal hardware layer. It extends IWebCamParent and exposes door and LCD commands, a tag reader,
 * andon lights, switch state events and number pad input. GetInitializer builds startup from the
 * device parameters, and Shutdown reports ConditionCodes through a callback.
 * BypassDualBadgeScannerCheck is read-only, so its value is set by the implementing class.
 */
using GuiShared.ViewModels;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlDevice.Hardware.RfidReaders.ImpinjRfidReader;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Portal
{
	public interface IPortalHAL:IWebCamParent
	{
		IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters);
		IPortalControlCommandExecutor DoorControlInterface {get;set;}
		ITagReader TagReaderInterface {get;set;}
		IPortalAndonController AndonInterface { get; set; }
		IPortalSwitchReadEventProvider SwitchReadInterface { get; set; }
		INumPadInputEventProvider NumPadInputInterface { get; set; }

		void Shutdown(System.Action<ConditionCodes> callback);

		bool BypassDualBadgeScannerCheck { get; }
	}
}
