/*
 * Creates the workers that load a tool into, or remove it from, a numbered compartment.
 */
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.Compartments
{
	public interface ICompartmentInventoryOpsFactory
	{
		ICompartmentInventoryLoader CreateInventoryLoader (int targetCompartment, ToolDisplay targetInventory);
		ICompartmentInventoryLoader CreateInventoryRemover (int targetCompartment, ToolDisplay targetInventory);
	}
}
