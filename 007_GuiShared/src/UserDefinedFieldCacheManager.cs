using Common.EventAggregator.Events;
using Database.UserDefinedFields;
using static GuiShared.Events;

namespace GuiShared
{
    /// <summary>
    /// Extends the base class to forward refresh cache requests to the GUIs via event aggregator and process 
    /// requests to refresh when user defined fields are updated anywhere in the system.
    /// </summary>
    public class UserDefinedFieldCacheManager : UdfCacheManager
    {
        private readonly IDisplayManagerBase mInfo;

        public UserDefinedFieldCacheManager(IDisplayManagerBase info, bool delayInitialRefresh = false) : base(info.DbConnectionString, delayInitialRefresh)
        {
            mInfo = info;
            mInfo.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Subscribe(OnUserDefinedFieldUpdated, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<UserDefinedFieldUpdateEvent>().Unsubscribe(OnUserDefinedFieldUpdated);
            // Unsubscribe before base disposal so no update event lands on a disposed cache.
            base.Dispose();
        }

        private void OnUserDefinedFieldUpdated(int id)
        {
            RefreshCache();
        }

        /// <summary>
        /// Every refresh, including ones started by the base class, is re-broadcast so GUIs reload
        /// their copy; -1 is the id sent for a full refresh.
        /// </summary>
        public override void RefreshCache()
        {
            base.RefreshCache();
            // The null check covers a refresh run from the base constructor, before mInfo has been
            // assigned.
            mInfo?.EventManager.GetEvent<UserDefinedFieldCacheRefreshEvent>().Publish(-1);
        }
    }
}
