/*
 * Sends a single tracking bag change, either an add or a delete identified by tag, to the service
 * and keeps the id the service returns in TrackingBagId. Local database updating and event firing
 * throw NotSupportedException, so InternalUpdateToService is the only operation this class
 * implements.
 */
using ToolControlSystem.Enums;
using Common.EventAggregator;
using Database.UpdateManagers;
using GuiShared;
using GuiShared.GuiUpdaters;

namespace ToolControlGUI.TrackingBags
{
	public class TrackingBagGuiUpdater : AbstractGuiUpdater
	{
		public string TrackingBagTag { get; }

		public int TrackingBagId { get; private set; }
		public bool IsDeleting { get; }

		public TrackingBagGuiUpdater(string bagTag, bool isDeleting)
		{
			TrackingBagTag = bagTag;
			IsDeleting = isDeleting;
		}
		public override ConditionLocations ConditionLocation => ConditionLocations.GUI__TRACKING_BAGS__UPDATE;

		protected override void FireEvents(IEventAggregator eventAggregator)
		{
			throw new System.NotSupportedException();
		}

		protected override IDbUpdateManager GetUpdater()
		{
			throw new System.NotSupportedException();
		}

		protected override void InternalUpdateToService(IDisplayManagerBase info)
		{
			// The employee override from GetDeviceLoggedInEmployeeIdOverride is passed along, so
			// the service can attribute the change to that employee.
			TrackingBagId = info.ServiceInterface.TrackingBagUpdate(TrackingBagTag, IsDeleting, GetDeviceLoggedInEmployeeIdOverride(info));
		}
	}
}
