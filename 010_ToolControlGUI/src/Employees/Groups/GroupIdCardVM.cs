/*
 * View model for an ID card that shows one group. Selecting an id loads that group through a
 * short-lived database connection, and creating a new card sets an empty group. The card's name
 * comes from the group, and its images come from a shared application resource.
 */
using System.Data.Common;
using Database;
using Database.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace ToolControlGUI.Employees.Groups
{
	public class GroupIdCardVM : AbstractIdCard
	{
		WcfGroup mGroup;
		public WcfGroup Group
		{
			get
			{
				return mGroup;
			}
			set
			{
				mGroup = value;
				// Raises the change notification so bindings pick up the newly loaded or created
				// group.
				OnPropertyChanged();
			}
		}
		public GroupIdCardVM(IDisplayManagerInfo info) : base(info)
		{
		}

		public override string DisplayName => Group?.DisplayName;
		public override string SubName => string.Empty;

		protected override ImageSource GetImage()
		{
			var img = Application.Current.FindResource("Group_Image") as BitmapImage;
			// Freezing makes the bitmap read-only, so it can be used from threads other than the
			// one that created it.
			img.Freeze();
			return img;
		}

		protected override ImageSource GetMiniImage()
		{
			return Application.Current.FindResource("Group_Image") as BitmapImage;
		}

		protected override void ChangeSelection(int id)
		{
			// A connection is opened for this single lookup and disposed when the block ends.
			using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				Group = new WcfGroupGetter(dbConnection).GetByPrimaryKey(id);
			}
		}

		protected override void CreateNew(int homeLocationId)
		{
			// The home location id is not used here, so the new group starts empty.
			Group = new WcfGroup();
		}
	}
}
