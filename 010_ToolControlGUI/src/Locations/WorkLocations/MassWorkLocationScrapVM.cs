/*
 * Turns a mass edit request into one item per target location, each either a refusal carrying a
 * reason or an update that deactivates the location.
 */
using System.Collections.Generic;
using System.Linq;
using Database;
using Database.Getters;
using Database.Validators;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
	public class MassWorkLocationScrapVM : AbstractMassLocationEditVM<HotLinkEditInfo>
	{
		public MassWorkLocationScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info): base(editRequest, info)
		{ }

		protected override string UpdateTypeLabel { get; } = GUIStrings.AddToGroup;

		/// <summary>
		/// Each target is loaded by id and checked in order, the first failing check deciding the
		/// reason, so a deactivated non-work location reports OperationNotApplicable. Validation
		/// sees the stored state because Deactivated is set only afterwards, and ToList runs every
		/// lookup while dbConnection is in use.
		/// </summary>
		protected override List<IMassEditItem> MassEditItemsGetter(System.Data.Common.DbConnection dbConnection)
			=> mEditRequest.EditTargets.Select(et => new WcfLocationGetter(dbConnection).GetByPrimaryKey(et.Id)).Select<WcfLocation, IMassEditItem>(target =>
					{
						if (target.Deactivated)
						{
							return new MassEditItem<WcfLocationUpdate>(ChangeProhibitedReasons.OperationNotApplicable);
						}

						if (target.LocationType != LocationTypes.WorkLocation)
						{
							return new MassEditItem<WcfLocationUpdate>(ChangeProhibitedReasons.LocationTypeIsNotWork);
						}

						if (WcfLocationValidator.Validate(target, null, dbConnection).Any())
						{
							return new MassEditItem<WcfLocationUpdate>(ChangeProhibitedReasons.LocationInInvalidState);
						}

						target.Deactivated = true;
						return new MassEditItem<WcfLocationUpdate>(target.Id, new WcfLocationUpdate { Location = target });

					}).ToList();
	}
}
