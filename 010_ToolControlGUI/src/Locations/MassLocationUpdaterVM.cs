/*
 * Mass-update view model that wraps each given location update in its own target, one per update,
 * and labels the confirmation prompt with the update label.
 */
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.Locations
{
	internal class MassLocationUpdaterVM : AbstractMassLocationEditVM<BaseMassEditRequest<LocationUpdateMassEditTarget>>
	{
		protected override string UpdateTypeLabel => GUIStrings.Update;

		public MassLocationUpdaterVM(List<WcfLocationUpdate> updates, IDisplayManagerInfo info) : base(new BaseMassEditRequest<LocationUpdateMassEditTarget>(updates.Select(update => new LocationUpdateMassEditTarget(update)).ToList()), info) { }
	}
}
