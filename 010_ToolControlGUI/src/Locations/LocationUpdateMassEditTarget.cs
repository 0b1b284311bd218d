/*
 * Mass-edit target wrapping a ready-made location update; its ids come from the update's location
 * and the update is returned unchanged.
 */
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
	public class LocationUpdateMassEditTarget : AbstractLocationMassEditTarget
	{
		public LocationUpdateMassEditTarget(WcfLocationUpdate update) : base(update.Location)
		{
			Update = update;
		}

		public WcfLocationUpdate Update { get; }

		public override WcfLocationUpdate GetLocationUpdate() => Update;
	}
}
