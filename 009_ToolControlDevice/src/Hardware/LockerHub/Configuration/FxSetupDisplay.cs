/*
 * Builds the screen model for a locker setup by pairing each configured module item with its
 * database compartment. Only item types with an addressable latch are matched: the module's
 * address is compared with the compartment number, and other types get a null compartment. The two
 * flags then report whether any matched compartment is a drop-off or an inventory compartment.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using GuiShared;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
	public class FxSetupDisplay
	{
		public FxSetupDisplay(FxSetupInfo setupInfo, List<WcfCompartment> dbCompartments)
		{
			SetupInfo = setupInfo;

			CompartmentDisplays = new List<CompartmentDisplay>();

			// With no module items the display list stays empty, so both flags are false.
			if (setupInfo.ModuleItems != null)
			{
				foreach (var module in setupInfo.GetListOfModuleItems())
				{
					WcfCompartment dbComp = null;

					if (module.ItemType.HasAddressableLatch())
					{
						// If several compartments share a number, the first is used; if none
						// match, the display gets null.
						dbComp = dbCompartments.FirstOrDefault(c => c.CompartmentNumber == module.Address);
					}

					CompartmentDisplays.Add(new CompartmentDisplay(module, dbComp));
				}
			}
		}

		public FxSetupInfo SetupInfo { get; set; }

		public List<CompartmentDisplay> CompartmentDisplays { get; set; }

		public IEnumerable<FxModuleItem> FilterModuleItemsByType(FxModuleItemTypes type)
		{
			return SetupInfo.GetListOfModuleItems().Where(item => item.ItemType == type);
		}

		public bool HasDropOffCompartments => CompartmentDisplays.Any(cd => cd.Compartment?.Type == CompartmentTypes.FlexHub_DropOff);

		public bool HasInventoryCompartments => CompartmentDisplays.Any(cd => cd.Compartment?.Type == CompartmentTypes.FlexHub_Inventory);
	}
}
