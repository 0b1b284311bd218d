/*
 * Switches the card to another master tool. It loads the master tool by primary key over a
 * short-lived connection, fills the card properties from it and then clears the displayed image.
 */
using System.Data.Common;
using Database;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Tools;

namespace ToolControlGUI.MasterTools
{
	public class MasterToolIdCardVM : ToolIdCardVM
	{
		public MasterToolIdCardVM(IDisplayManagerInfo info) : base(info) 
		{
		}

		protected override void ChangeSelection(int id)
		{
			using (var db = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				db.Open();
				mMasterTool = new WcfMasterToolGetter(db, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id);
				LoadPropertiesFromMaster();
			}
			DisplayImage = null;
		}
	}
}
