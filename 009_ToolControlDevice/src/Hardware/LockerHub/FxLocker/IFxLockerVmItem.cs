/*
 * A locker compartment item as listed in a view: its address, type, text and selection flag.
 */
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
	public interface IFxLockerVmItem
	{
		int Address { get; }
		bool IsSelected { get; set; }
		string Description { get; set; }
		CompartmentTypes CompartmentType {get;set;}
	}
}
