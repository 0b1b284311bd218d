/*
 * Drives join-detail entry on Windows devices. The base process is told that TCP-layer connections
 * are supported, and password prompts open a touch-screen keyboard overlay. Time sync is enabled
 * and set up as an NTP client of the service computer named in the join info.
 */
using System;	
using GuiShared.ServiceInterface;	
using ToolControlSystem.Wcf;	
using ToolControlGUI.Shared;	
using ToolControlSystem.LocalizedText;	
using GuiShared.ViewModels;	
using ToolControlGUI;	
using ToolControlSystem.FileTransfer;	
using ToolControlSystem.Interfaces;	
using GuiShared;	
	
namespace ToolControlDevice.ServiceInterface	
{	
	/// <summary>
	/// Join-detail entry for Windows devices, which can always connect over the TCP layer.
	/// </summary>
	public class DeviceJoinServiceInfoEntryProcessWindows : DeviceJoinServiceInfoEntryProcess	
	{	
		public DeviceJoinServiceInfoEntryProcessWindows(JoinServiceInfo initialValues, IDisplayManagerBase info)	
			: base(initialValues, info, supportsTcpLayerConnection: true)	
		{	
		}	
	
		protected override void PromptUserForPassword(Action<string> callback, IDisplayManagerBase info)	
		{	
			// The callback is handed to the overlay, so the password reaches the caller through it
			// rather than as a return value.
			new TouchScreenKeyboardOverlayPwBoxVM(info, GUIStrings.PasswordEnter, callback)	
				.Launch();	
		}	
	
		protected override bool SupportsTimeSync()	
		{	
			return true;	
		}	
	
		protected override void ConfigureTimeSync(JoinServiceInfo joinInfo)	
		{	
			TimeSyncer.ConfigureNtpServerClient(joinInfo.ServiceConnectionParams.ComputerName);	
		}	
	}	
}
