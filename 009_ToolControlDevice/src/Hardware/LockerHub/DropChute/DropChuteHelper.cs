/*
 * Looks up the drop chute door and scanner interfaces on the locker hub's hardware layer through
 * one shared path. That path fails with NoResponseFromHardware at the caller's location when the
 * device's hardware interface is not ILockerHubMainHw.
 */
#region

using System;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlSystem;
using ToolControlSystem.Enums;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public static class DropChuteHelper
	{
		public static IDropChuteDoors GetDropChuteDoorInterface(IDeviceInfo info, ConditionLocations location)
		{
			return GetInterfaceFromHardware(info, location, hal => hal.DropChuteDoorInterface);
		}

		public static IDropChuteScanner GetDropChuteScannerInterface(IDeviceInfo info, ConditionLocations location)
		{
			return GetInterfaceFromHardware(info, location, hal => hal.DropChuteScannerInterface);
		}

		/// <summary>
		/// The getter receives the ILockerHubHAL held by the main hardware object, and its result
		/// is returned unchanged, so a null interface reaches the caller as null.
		/// </summary>
		private static TInterface GetInterfaceFromHardware<TInterface>(IDeviceInfo info,
		                                                               ConditionLocations location,
		                                                               Func<ILockerHubHAL,
			                                                               TInterface> interfaceGetter)
		{
			if (info.HardwareLayer.HardwareInterface is ILockerHubMainHw hardwareLayer)
			{
				return interfaceGetter(hardwareLayer.HardwareLayer);
			}

			throw new ToolControlException(new ConditionInfo(ConditionCodes.NoResponseFromHardware, location));
		}
	}
}
