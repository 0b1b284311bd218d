/*
 * Base for monitors that check tool statuses in the local database again and again. Each pass
 * opens a connection, asks the subclass for status updates and whether to check again, wraps each
 * update in a tool change, and applies the changes through ToolChangeLocalUpdater. Passes run at
 * construction, 120000 ms after a pass that asked for a retry, on user time changes, and through a
 * throttler on tool update events. The constructor creates the timer, calls the virtual
 * LoadParameters before any subclass constructor body runs, subscribes to events, and then runs
 * the first pass.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using Database;
using GuiShared.GuiUpdaters;
using static ToolControlSystem.Events;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Tools
{
	public abstract class AbstractToolStatusMonitor
	{
		protected readonly IDeviceInfoBase mInfo;

		/// <summary>
		/// A one-shot timer, started again only after a pass whose subclass result asks for a
		/// retry.
		/// </summary>
		private OneShotTimer mRefreshTimer;
		private const int REFRESH_TIMER_INTERVAL_MSECS = 120000;

		private Throttler mToolUpdateThrottler;
		
		/// <summary>
		/// Returns the updates to apply and whether another pass should follow after the refresh
		/// interval.
		/// </summary>
		protected abstract ValueTuple<List<WcfToolStatusUpdate>, bool> UpdateStatusChangesSpecific(DbConnection dbConnection);

		private readonly object mUpdateStatusChangesLock = new object();
		
		public AbstractToolStatusMonitor(IDeviceInfoBase info)
		{
			mInfo = info;
			mRefreshTimer = new OneShotTimer(UpdateStatusChanges, REFRESH_TIMER_INTERVAL_MSECS);
			LoadParameters();
			mInfo.EventManager.GetEvent<UserChangedTimeEvent>().Subscribe(OnUserTimeChangedEvent, Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);
			mInfo.EventManager.GetEvent<Events.ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.BackgroundThread, true);
			UpdateStatusChanges();
		}

		public virtual void Dispose()
		{
			if (mRefreshTimer != null)
			{
				mRefreshTimer.Dispose();
				mRefreshTimer = null;
			}

			mInfo.EventManager.GetEvent<UserChangedTimeEvent>().Unsubscribe(OnUserTimeChangedEvent);
			mInfo.EventManager.GetEvent<Events.ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);

			mToolUpdateThrottler?.Dispose();
			mToolUpdateThrottler = null;
		}

		protected void UpdateStatusChanges()
		{
			// Timer, event and throttler callbacks can all reach this method; the lock runs their
			// passes one at a time.
			lock (mUpdateStatusChangesLock)
			{
				// The timer is stopped first, so an event-driven pass replaces the pending timed
				// one; a retry then counts the full 120000 ms from the end of this pass.
				mRefreshTimer?.Stop();

				// Starts as true, so a pass that throws is tried again after the refresh interval.
				var retry = true;
				try
				{
					var updateList = new List<WcfToolStatusUpdate>();

					using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
					{
						dbConnection.Open();
						var updateResult = UpdateStatusChangesSpecific(dbConnection);
						updateList = updateResult.Item1;
						retry = updateResult.Item2;
					}

					if (updateList.Count > 0)
					{
						var changes = new List<WcfToolChangeUpdate>();
						foreach (var change in updateList)
						{
							// One change per status update, with only the status list filled in.
							changes.Add(new WcfToolChangeUpdate(change.ToolStatus.ToolID, null, null, new[] {change}, null, null, null, null, null, null, null, null));
						}

						new ToolChangeLocalUpdater(changes, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache).Execute(-1, mInfo.EventManager, mInfo.DbConnectionString);
					}
				}
				catch (Exception e)
				{
					Log.Write(e);
				}

				if(retry)
					mRefreshTimer?.Start();
			}
		}

		protected virtual void LoadParameters()
		{
		}

		protected virtual void OnUserTimeChangedEvent(object arg1)
		{
			Log.Write("User time changed event, re-evaluating statuses");
			UpdateStatusChanges();
		}

		protected virtual void OnToolUpdateEvent(object arg1)
		{
			// Tool updates go through a throttler with a 5000 ms setting, created on the first
			// event, instead of each starting a pass directly.
			if (mToolUpdateThrottler == null)
			{
				mToolUpdateThrottler = new Throttler(UpdateStatusChanges, 5000);
			}
			mToolUpdateThrottler.RequestAction(false);
		}
	}
}
