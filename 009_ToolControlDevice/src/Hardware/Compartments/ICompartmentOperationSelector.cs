/*
 * A contract for deciding the outcome of a compartment operation; implementations deliver their
 * result through the callback instead of returning it.
 */
using System;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Compartments
{
	public interface ICompartmentOperationSelector
	{
		void Start (WcfCompartment targetCompartment, ToolDisplay existingCompartmentInventory, ToolDisplay newCompartmentInventory, bool supportsDropOffCompartments, bool toolSelectedInsteadOfCompartment,
		            Action<CompartmentOperationSelection> callback);
	}
}
