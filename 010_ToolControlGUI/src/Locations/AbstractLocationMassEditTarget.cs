/*
 * Mass-edit target for one location, keyed twice by its id; subclasses supply the update to send.
 */
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
	public abstract class AbstractLocationMassEditTarget : BaseObjectTarget
	{
		public abstract WcfLocationUpdate GetLocationUpdate();

		public AbstractLocationMassEditTarget(WcfLocation location) : base(location.Id, location.Id)
		{
		}
	}
}
