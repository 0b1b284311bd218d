/*
 * Holds the work location and the optional generic location shown on an ID card. Both are loaded
 * over one database connection each time the selection changes, and then the card is refreshed.
 * DisplayName and SubName are read from these two objects, and AdditionalInfo carries the work
 * order text. CreateNew instead shows a fresh, unsaved WcfLocation of type WorkLocation with no
 * generic and no work order.
 */
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using System.Data.Common;
using System.Windows.Media;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkLocationIdCardVM : AbstractIdCard, IWorkLocationIdCard
    {
        public WcfLocation Location { get; private set; }
        public WcfLocationGeneric Generic { get; private set; }

        public WorkLocationIdCardVM(IDisplayManagerInfo info) : base(info)
        {
        }

        public void ChangeSelection(int id, int? genericId, string workOrder)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                Location = new WcfLocationGetter(conn).GetByPrimaryKey(id);
                // Without a genericId, Generic is set to null, so the previous selection's generic
                // name does not stay as SubName.
                Generic = genericId.HasValue ? new LocationGenericDb(conn, false).GetById(genericId.Value) : null;
            }

            AdditionalInfo = workOrder;
            Refresh();
        }

        public override string DisplayName => Location?.Name;

        public override string SubName => Generic?.Name;

        protected override ImageSource GetImage()
        {
            return System.Windows.Application.Current.FindResource("WorkLocation_Image") as System.Windows.Media.Imaging.BitmapImage;
        }

        protected override ImageSource GetMiniImage()
        {
            return System.Windows.Application.Current.FindResource("WorkLocation_Image") as System.Windows.Media.Imaging.BitmapImage;
        }

        /// <summary>
        /// The base single-id selection clears both the generic and the work order text.
        /// </summary>
        protected override void ChangeSelection(int id)
        {
            ChangeSelection(id, null, null);
        }

        protected override void CreateNew(int homeLocationId)
        {
            WcfLocation loc = new WcfLocation(ToolControlSystem.Enums.LocationTypes.WorkLocation);
            Location = loc;
            Generic = null;
            AdditionalInfo = null;
            Refresh();
        }
    }
}
