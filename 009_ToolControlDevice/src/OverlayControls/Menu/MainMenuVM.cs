/*
 * Builds the device's main menu: the constructor adds entries to the inherited option collection,
 * and each entry is gated by a hardware capability, the GUI type, a provider passed in by the
 * caller, or a permission. Three commands handle power. Power-down opens a two-button dialog whose
 * buttons run the shutdown and restart commands. Those two commands publish a ShutdownRequestEvent
 * rather than acting on the OS themselves. Static helpers build standalone buttons for service
 * connection, tool import and employee editing, which other menus can place without a main menu
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Common;
using Database;
using ToolControlDevice.Employees;
using ToolControlDevice.ITNetworking;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.TechnicalSupport;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using NameId = ToolControlSystem.DisplayClasses.NameId;
using IdName = ToolControlSystem.DisplayClasses.NameId;

namespace ToolControlDevice.OverlayControls.Menu
{
	public class MainMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
	{
		
		public MainMenuVM(
			IDeviceInfo info,
			Action systemChangesMenuProvider,
			Action troubleshootingMenuProvider,
			Action finishedCallback = null)
			: base(info, GUIStrings.MainMenu, finishedCallback)
		{
			// Inventory is offered only when the hardware layer reports support for it; it opens
			// the list with no filter mode preactivated.
			if (info.HardwareLayer.SupportsInventory)
			{
				mMenuOptionsCollection.Add(new MainMenuItem(
					GUIStrings.Inventory,
					() => info.HardwareLayer.ToolListManager.ShowInventoryCommand.Execute(FilterInventoryPreActivateModes.NoFilter),
					ConditionLocations.MainMenu_Standard, info));
			}
			// Device status needs a device database; when the device has no tool id, -1 is passed
			// to the overlay instead.
			if (info.GuiType.HasDeviceDb())
			{
				mMenuOptionsCollection.Add(new MainMenuItem(
					GUIStrings.DeviceStatusTitle,
					() => new ToolControlDevice.Tools.CommitToolOverlayDeviceVM(
							info,
							mDeviceInfo.CurrentEmployee,
							mDeviceInfo.Device.ToolId ?? -1,
							true)
						.Launch(),
					ConditionLocations.MainMenu_ToolTransactions, info));
			}
			// Audit also requires the DeviceAudit permission, and a failing start is reported by
			// LaunchAudit as an overlay instead of being thrown.
			if (info.HardwareLayer.SupportsAudit)
			{
				mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Audit, Permissions.DeviceAudit, info,
					() => LaunchAudit(info), ConditionLocations.MainMenu_Audit));
			}
			
			// The IT menu is always added, guarded by both an admin-mode and an operator-mode
			// permission; the wrapper supplies the callback cb that the IT menu receives.
			mMenuOptionsCollection.Add(new MenuItemWrappedAdminOnlyAccess(
				GUIStrings.ITMenu,
				mDeviceInfo,
				Permissions.AdminModeMenu,
				Permissions.OperatorModeMenu_IT,
				ConditionLocations.MainMenu_IT,
				cb => new ITControlsMenuVM(mDeviceInfo, cb).Launch()));
			
			// System changes and troubleshooting appear only when the caller passes a provider,
			// and that provider itself becomes the button action.
			if (systemChangesMenuProvider != null)
			{
				mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.SystemChanges, systemChangesMenuProvider, ConditionLocations.MainMenu_SystemChangesButton, info));	
			}
			
			if (troubleshootingMenuProvider != null)
			{
				mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.Troubleshooting, troubleshootingMenuProvider, ConditionLocations.MainMenu_Troubleshooting, info));	
			}
			
			// Volume is offered only where the software controls the OS; the same permission fills
			// both permission slots of the wrapper.
			if (info.GuiType.DoesGuiTypeSoftwareControlOS())
			{
				mMenuOptionsCollection.Add(new MenuItemWrappedAdminOnlyAccess(
					GUIStrings.Volume,
					mDeviceInfo,
					Permissions.OperatorModeButton_Volume,
					Permissions.OperatorModeButton_Volume,
					ConditionLocations.MainMenu_Volume,
					cb => new VolumeAdjustVM(Info, cb).Launch()));
			}
			
			var elementClicked = ConditionLocations.MainMenu_About;
			mMenuOptionsCollection.Add(new MainMenuItem(
				GUIStrings.About,
				() => new AboutOverlayVM(mDeviceInfo).Launch(),
				elementClicked, info));
			
			// Get Support reuses the generic overlay to host the support contact view model under
			// the same title.
			mMenuOptionsCollection.Add(new MainMenuItem(
				GUIStrings.GetSupport,
				() => new StandardOverlayVM(
					        mDeviceInfo,
					        GUIStrings.GetSupport,
					        new SupportContactInfoVM(mDeviceInfo)).Launch(),
				ConditionLocations.MainMenu_GetSupport,
				info));

			// Power-down is enabled only where the software controls the OS. It is created before
			// ShutdownCommand and RestartCommand, which works because its execute delegate reads
			// those properties only when it runs.
			PowerDownCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MainMenu_PowerDownButton, GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => PowerDownCommandCanExecute(),
				ExecuteDelegate = x => PowerDownCommandExecute()
			};
			// Shutdown and restart are always executable; the menu reaches them through the
			// power-down dialog.
			ShutdownCommand =  new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MainMenu_ShutDownCommand, GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => ShutdownCommandExecute()
			};
			RestartCommand =  new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MainMenu_RestartCommand, GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => RestartCommandExecute()
			};
		}

		public ICommand PowerDownCommand { get; }
		public ICommand ShutdownCommand { get; }
		public ICommand RestartCommand { get; }

		private bool PowerDownCommandCanExecute() => mDeviceInfo.GuiType.DoesGuiTypeSoftwareControlOS();
		private void PowerDownCommandExecute()
		{
			// Ids 0 and 1 tell the two choices apart, and each button carries the command it runs.
			List<ScreenObjectSelectorDisplay> buttonList = new List<ScreenObjectSelectorDisplay>
			{
				 new ScreenObjectSelectorDisplay(new NameId(0, ToolControlSystem.LocalizedText.GUIStrings.Shutdown), ShutdownCommand),
				 new ScreenObjectSelectorDisplay(new NameId(1, ToolControlSystem.LocalizedText.GUIStrings.Restart), RestartCommand)
			 };
			new DialogMultiButtonVM(mDeviceInfo, string.Empty, buttonList).Launch();
		}
		
		private void ShutdownCommandExecute()
		{
			// The request goes out as an event for a subscriber to carry out; the string labels
			// where the request came from.
			mDeviceInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.ShutdownOS, "Main Menu Shutdown Command"));
		}
		
		private void RestartCommandExecute()
		{
			mDeviceInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.RestartOS, "Main Menu Restart Command"));
		}

		/// <summary>
		/// Starts an audit on the hardware layer. Any code other than Success is logged and shown
		/// as an error overlay, and no exception is thrown to the caller.
		/// </summary>
		private void LaunchAudit(IDeviceInfo info)
		{
			var err = info.HardwareLayer.StartAudit();
			if (err != ConditionCodes.Success)
			{
				Log.Write(err);
				// The failing code is wrapped together with the audit location, so the overlay
				// reports where it occurred.
				var emsg = new ErrorMessageOverlayVM(
								new ToolControlException(
									new ConditionInfo(
										err,
										ConditionLocations.MainMenu_Audit)),
								Info);
				emsg.Launch();
			}
		}
		
		/// <summary>
		/// Static, so other menus can place this button; the label joins two localized strings with
		/// a colon, and the join overlay receives the device serial number.
		/// </summary>
		public static IMenuButtonProvider GetChangeServiceConnectionMenuButton(IDeviceInfo info)
		{
			return new MenuItemWrappedAccess(GUIStrings.Change + ": " + GUIStrings.ServiceConnection,
				info,
				Permissions.OperatorModeMenu_ChangeServiceConnection,
				ConditionLocations.MainMenu_ChangeServiceConnection,
				cb => new JoinServiceOverlayFrameworkVM(info, info.Device.SerialNumber, null, cb, false).Launch());
		}
		
		public static IMenuButtonProvider GetImportToolsMenuButton(IDeviceInfo info)
		{
			// Import first passes through admin-mode access, which launches the importer through
			// its callback; employee editing below follows the same pattern with false as the last
			// argument.
			return new MainMenuItem(GUIStrings.Import + ": " + GUIStrings.Tools,
					() => new AdminModeAccessVM(info, cb => new ToolImporterWrapperVM(GUIStrings.Import + ": " + GUIStrings.Tools, info, cb).Launch(), true).Start(),
					ConditionLocations.MainMenu_ToolsFileImport,
					info);
		}

		public static IMenuButtonProvider GetEditEmployeeMenuButton(IDeviceInfo info)
		{
			return new MainMenuItem(GUIStrings.Edit + ": " + GUIStrings.Employee, 
					() => new AdminModeAccessVM(info,
							cb => new EmployeeEditMenu(info, cb).Launch(), false).Start(),
					ConditionLocations.MainMenu_EditEmployee,
					info);
		}
	}
}
