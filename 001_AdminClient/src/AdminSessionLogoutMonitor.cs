/*
 * Gives the admin session logout monitor its timeout in seconds, read from the applied
 * configuration of the current location. The value is loaded from the database at construction and
 * again whenever the current location or a location changes; each change also resets the base
 * monitor. The base class reads the cached value through GetIntervalInSeconds.
 */
using GuiShared;
using static GuiShared.Events;
using System;
using System.Data.Common;
using ToolControlSystem.EventLog;

namespace AdminClient
{
    public class AdminSessionLogoutMonitor: AbstractLogoutMonitor
    {
        #region Fields

        /// <summary>
        /// Cached timeout, so GetIntervalInSeconds does not touch the database.
        /// </summary>
        int mIntervalInSeconds;

        #endregion

        #region Constructors

        public AdminSessionLogoutMonitor(IDisplayManagerBase info): base(info)
        {
            UpdateInterval();
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdatedEvent, Common.EventAggregator.Events.ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdatedEvent, Common.EventAggregator.Events.ThreadOption.UIThread, true);
        }

        #endregion

        #region Overrides

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdatedEvent);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdatedEvent);
            base.Dispose();
        }

        #endregion

        #region Event Handling

        private void OnCurrentLocationUpdatedEvent(ToolControlSystem.Wcf.WcfLocation obj)
        {
            UpdateInterval();
            // Reset_NonStatic(false) runs after the interval is reloaded, so the reset works with
            // the new value.
            Reset_NonStatic(false);
        }

        private void OnLocationUpdatedEvent(int obj)
        {
            UpdateInterval();
            Reset_NonStatic(false);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// With no current location the root location's configuration is used; a missing
        /// configuration or timeout gives 0.
        /// </summary>
        private void UpdateInterval()
        {
            using (DbConnection conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                mIntervalInSeconds = new Database.Getters.WcfConfigGetter(conn, null, null)
                    .GetAppliedConfigForLocationId(mInfo.CurrentLocation?.Id ?? EventLog.ROOT_LOCATION_ID)
                    ?.AdminSessionTimeoutSeconds ?? 0;
            }
        }

        /// <summary>
        /// Returns the cached value, which holds whatever was last loaded by UpdateInterval.
        /// </summary>
        protected override int GetIntervalInSeconds()
        {
            return mIntervalInSeconds;
        }

        #endregion
    }
}
