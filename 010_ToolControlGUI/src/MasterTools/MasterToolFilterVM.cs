/*
 * Supplies the master tools offered by a combo-box filter. Each call opens and disposes its own
 * database connection and reads the tools through WcfMasterToolGetter. Unless the filter was built
 * with includeDeactivated, deactivated master tools are left out of both the full list and a
 * single refreshed item.
 */
using GuiShared;
using ToolControlGUI.Shared.SelectorLists;
using Database;
using Database.Getters;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
	public class MasterToolFilterVM : AbstractComboBoxFilterVM
	{
		public MasterToolFilterVM(IDisplayManagerInfo info, Action changed, bool includeDeactivated = false) : base(info, changed, null, null, includeDeactivated)
		{
		}

		protected override IEnumerable<IScreenObject> GetAllItems()
		{
			List<WcfMasterTool> masterToolsAll;
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				masterToolsAll = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetAll();
			}
			return mIncludeDeactivated ? masterToolsAll : masterToolsAll.Where(mt => mt.Deactivated == false);
		}

		protected override IScreenObject GetUpdatedItem(int itemId)
		{
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				var res = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(itemId);
				// When res is null, res?.Deactivated == false is false, so a missing row returns
				// null just as a deactivated one does, unless mIncludeDeactivated is set.
				if (mIncludeDeactivated || res?.Deactivated == false)
				{
					return res;
				}
				return null;
			}
		}
	}
}
