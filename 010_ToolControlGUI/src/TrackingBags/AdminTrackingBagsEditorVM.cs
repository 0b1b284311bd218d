/*
 * Checks, over one database connection, whether the current employee has the TrackingBagsEdit
 * permission and reads the service parameters. It then builds the tracking bags editor with both
 * values. Because the parameters are passed in, the editor does not stream them through DbSyncer
 * itself.
 */
using GuiShared;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using Database;
using ToolControlSystem.Enums;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Wcf;
using Database.Update;

namespace ToolControlGUI.TrackingBags
{
	public class AdminTrackingBagsEditorVM : AbstractMainEditorVM
	{
		public TrackingBagsEditorVM EditorVM { get; }

		public AdminTrackingBagsEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
		{
			bool canEdit;
			WcfServiceParameters parameters;
			using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
			{
				conn.Open();
				var dbLocations = new LocationTreeDb(conn);
				canEdit = dbLocations.PermissionCheck(Info.CurrentEmployee.Id, Permissions.TrackingBagsEdit);
				parameters = new ServiceParametersDb(conn).GetServiceParameters();
			}
			// The connection has already been closed here; the editor opens its own when it needs
			// a tool display cache.
			EditorVM = new TrackingBagsEditorVM(info, canEdit, parameters);
		}
	}
}
