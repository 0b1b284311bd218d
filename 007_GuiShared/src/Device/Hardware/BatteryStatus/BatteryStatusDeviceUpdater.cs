/*
 * Turns a battery control status into a database update. Each battery is stamped with the event's
 * device location id and handed, together with the event info, to a BatteryUpdater. No events are
 * fired, and pushing the update to the service throws NotSupportedException.
 */
using Common.EventAggregator;
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using static ToolControlSystem.Events;

namespace GuiShared.Device.Hardware.BatteryStatus
{
   public class BatteryStatusDeviceUpdater:AbstractGuiUpdater
   {
      private readonly BatteryControlStatus mStatus;
      private readonly EventLogInfo mEventInfo;
      public override ConditionLocations ConditionLocation { get; } = ConditionLocations.BatteryStatusUpdate;
      public BatteryStatusDeviceUpdater(BatteryControlStatus status, EventLogInfo eventInfo)
      {
         mStatus = status;
         mEventInfo = eventInfo;
      }

      protected override void FireEvents(IEventAggregator eventAggregator)
      {}

      protected override IDbUpdateManager GetUpdater()
      {
         // Cast throws InvalidCastException if any entry is not a WcfBattery.
         var wcfbats = mStatus.BatteryStatuses.Cast<WcfBattery>().ToList();
         foreach (var wcfbat in wcfbats)
         {
            wcfbat.LocationId = mEventInfo.DeviceLocationId;
         }
         return new BatteryUpdater(wcfbats, mEventInfo);
      }

      protected override void InternalUpdateToService(IDisplayManagerBase info) {throw new System.NotSupportedException();}
   }
}
