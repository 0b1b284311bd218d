/*
 * Builds the load, remove and audit workers for a compartment and picks each worker's hardware
 * family from the compartment number. Locker hub compartments get locker hub workers. Every other
 * number gets rotary tambour workers, and these are handed the device's hardware interface as
 * RotaryTambourHardware. All three methods return ICompartmentInventoryLoader, so callers start
 * each of them the same way.
 */
using Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.Audit;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlDevice.Hardware.RotaryTambour.Audit;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Compartments
{
	public class CompartmentInventoryOpsFactory : ICompartmentInventoryOpsFactory
	{
		private readonly IDeviceInfo mDeviceInfo;
		private readonly ToolDisplayCache mToolDisplayCache;

		public CompartmentInventoryOpsFactory (IDeviceInfo info,ToolDisplayCache toolDisplayCache)
		{
			mDeviceInfo = info;
			mToolDisplayCache = toolDisplayCache;
		}

		/// <summary>
		/// The null-conditional chain and the as cast give the tambour loader a null hardware
		/// reference when the device info is null, when it has no hardware layer, or when that
		/// layer's interface is not RotaryTambourHardware.
		/// </summary>
		public ICompartmentInventoryLoader CreateInventoryLoader (int targetCompartment, ToolDisplay targetInventory)
		{
			// check device type here
			if (WcfCompartment.IsCompartmentNumberFlexHub(targetCompartment))
			{
				return new CompartmentInventoryLoaderLockerHub(mDeviceInfo,targetCompartment,targetInventory);
			}

			return new CompartmentInventoryLoaderRotaryTambour(mDeviceInfo,
				mToolDisplayCache,
				mDeviceInfo?.HardwareLayer?.HardwareInterface as RotaryTambourHardware,
				targetCompartment,targetInventory);
		}

		public ICompartmentInventoryLoader CreateInventoryRemover (int targetCompartment, ToolDisplay targetInventory)
		{
			// check device type here
			if (WcfCompartment.IsCompartmentNumberFlexHub(targetCompartment))
			{
				return new CompartmentInventoryRemoverLockerHub(mDeviceInfo,targetCompartment,targetInventory);
			}

			return new CompartmentInventoryRemoverRotaryTambour(mDeviceInfo,
				mToolDisplayCache,
				mDeviceInfo?.HardwareLayer?.HardwareInterface as RotaryTambourHardware,
				targetCompartment,targetInventory);
		}

		/// <summary>
		/// This method is not part of ICompartmentInventoryOpsFactory, so callers need this
		/// concrete class to use it. The tambour auditor is given neither the target inventory nor
		/// the display cache.
		/// </summary>
		public ICompartmentInventoryLoader CreateCompartmentAuditor (int targetCompartment, ToolDisplay targetInventory,LockerHub.FxLocker.FxUserErrorReportingVM diagnosticsHandler)
		{
			// check device type here
			if (WcfCompartment.IsCompartmentNumberFlexHub(targetCompartment))
			{
				return new CompartmentAuditorLockerHub(mDeviceInfo,targetCompartment,targetInventory,diagnosticsHandler);
			}

			return new CompartmentAuditorRotaryTambour(mDeviceInfo,targetCompartment,diagnosticsHandler);
		}
	}
}
