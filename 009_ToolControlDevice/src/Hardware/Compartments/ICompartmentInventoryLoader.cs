/*
 * Starts a compartment inventory job and reports its outcome through the callback.
 */
using System;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Compartments
{
	public interface ICompartmentInventoryLoader
	{
		void Start(Action<ConditionInfo> callback, bool allowUserManualCancel);
	}
}
