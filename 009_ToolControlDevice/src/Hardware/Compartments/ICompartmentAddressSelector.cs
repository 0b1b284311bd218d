/*
 * Starts a compartment pick and hands the result to the callback.
 */
using System;

namespace ToolControlDevice.Hardware.Compartments
{
	public interface ICompartmentAddressSelector
	{
		void Start(Action<CompartmentAddressSelection> callback);
	}
}
