/*
 * Supplies the status types for a combo-box filter, reading all of them or one by id through
 * WcfStatusTypeGetter. The base class gets the StatusTypeUpdateEvent and the changed callback, and
 * these two overrides are its data source.
 */
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared.SelectorLists;

namespace ToolControlGUI.Tools.StatusTypes
{
	public class StatusTypesFilterVM : AbstractComboBoxFilterVM
	{
		public StatusTypesFilterVM(IDisplayManagerInfo info, System.Action changed)
			: base(info, changed, info.EventManager.GetEvent<StatusTypeUpdateEvent>()) { }

		protected override IEnumerable<IScreenObject> GetAllItems()
		{
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				// Each call opens its own connection before the getter is built, and the using
				// block disposes it when the method returns or throws.
				conn.Open();
				return new WcfStatusTypeGetter(conn).GetAll();
			}
		}

		protected override IScreenObject GetUpdatedItem(int itemId)
		{
			using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();
				return new WcfStatusTypeGetter(conn).GetByPrimaryKey(itemId);
			}
		}
	}
}
